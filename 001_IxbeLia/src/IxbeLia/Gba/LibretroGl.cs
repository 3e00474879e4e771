/*
 * Makes a hidden OpenGL context for the core, keeps it in static state, and copies the core's
 * pictures back into managed memory. Prepare runs Create once under a lock: a WGL window and
 * context on Windows, or SDL2 ones elsewhere. Then it loads every entry point, checks for GL 3 or
 * later, and leaves the context not current. After that, callers Bind the context, call Size so a
 * framebuffer exists, let the core draw into the framebuffer it gets from CurrentFramebuffer, call
 * Read to get the frame copied one call earlier, and then Release. FreeTargets deletes the GL
 * objects but keeps the context.
 */
using System;
using System.Runtime.InteropServices;

namespace IxbeLia.Gba {

    // A small GL context this process makes for itself. The game draws on
    // its own device, so a core that wants OpenGL gets a hidden window and
    // a context of its own. The core is handed the framebuffer to draw into
    // and a getProcAddress to find its entry points.
    //
    // On Windows the window and context come from WGL; everywhere else
    // they come from SDL2.
    //
    // The picture comes back through two pack pixel-buffer objects, a frame
    // behind, so it doesn't wait in glReadPixels for the GPU to get to that
    // point. The bytes are read as RGBA, one uint per pixel, with no padding
    // between rows.
    internal static class LibretroGl {

        /// <summary>
        /// Names passed to glGetString by CheckVersion to build Renderer.
        /// </summary>
        const uint GlVersion = 0x1F02;
        const uint GlRenderer = 0x1F01;
        const uint GlVendor = 0x1F00;

        /// <summary>
        /// Enum and bit values for the texture, framebuffer, renderbuffer and pack-buffer calls in
        /// Size, Read and FreeTargets; the three *BufferBit values are OR'd into one glClear mask.
        /// </summary>
        const uint Texture2D = 0x0DE1;
        const uint Rgba = 0x1908;
        const uint UnsignedByte = 0x1401;
        const uint TextureMinFilter = 0x2801;
        const uint TextureMagFilter = 0x2800;
        const uint Nearest = 0x2600;
        const uint FramebufferTarget = 0x8D40;
        const uint ReadFramebuffer = 0x8CA8;
        const uint DrawFramebuffer = 0x8CA9;
        const uint ColorAttachment0 = 0x8CE0;
        const uint DepthStencilAttachment = 0x821A;
        const uint RenderbufferTarget = 0x8D41;
        const uint Depth24Stencil8 = 0x88F0;
        const uint FramebufferComplete = 0x8CD5;
        const uint DrawFramebufferBinding = 0x8CA6;
        const uint ReadFramebufferBinding = 0x8CAA;
        const uint PixelPackBufferBinding = 0x88ED;
        const uint PackAlignment = 0x0D05;
        const uint PackRowLength = 0x0D02;
        const uint PixelPackBuffer = 0x88EB;
        const uint StreamRead = 0x88E1;
        const uint ReadOnly = 0x88B8;
        const uint ColorBufferBit = 0x00004000;
        const uint DepthBufferBit = 0x00000100;
        const uint StencilBufferBit = 0x00000400;

        /// <summary>
        /// Only Prepare takes this lock; Bind, Size, Read and the rest use the shared fields
        /// without it.
        /// </summary>
        static readonly object Lock = new object();

        /// <summary>
        /// Set by the first Prepare whether Create succeeds or not, so later calls just report the
        /// stored outcome.
        /// </summary>
        static bool _tried;
        /// <summary>
        /// The hidden Win32 window, or the SDL window elsewhere; _dc is only filled on Windows.
        /// </summary>
        static IntPtr _window;
        static IntPtr _dc;
        /// <summary>
        /// Assigned only as the last step of a successful Create, so a non-zero value means
        /// everything was set up.
        /// </summary>
        static IntPtr _context;
        /// <summary>
        /// Module handle of opengl32.dll, which Find uses to reach the entry points
        /// wglGetProcAddress doesn't give; it stays zero outside Windows.
        /// </summary>
        static IntPtr _opengl;

        public static bool Available => _context != IntPtr.Zero;
        /// <summary>
        /// The message of whatever Create threw; null when nothing failed.
        /// </summary>
        public static string Problem { get; private set; }
        /// <summary>
        /// Filled in by CheckVersion before the version test, so it is set even when the GL is too
        /// old.
        /// </summary>
        public static string Renderer { get; private set; } = "";

        // --- OpenGL entry points ---

        static GetStringFn glGetString;
        /// <summary>
        /// These stay null until LoadFunctions runs, so every GL call in this class needs a
        /// successful Prepare first.
        /// </summary>
        static GetIntegervFn glGetIntegerv;
        static GenFn glGenTextures;
        static DeleteFn glDeleteTextures;
        static BindFn glBindTexture;
        static TexParameteriFn glTexParameteri;
        static TexImage2DFn glTexImage2D;
        static PixelStoreiFn glPixelStorei;
        static UIntFn glReadBuffer;
        static ReadPixelsFn glReadPixels;
        static ClearColorFn glClearColor;
        static UIntFn glClear;
        /// <summary>
        /// The GL 3 framebuffer and buffer-object calls; LoadFunctions requires each of them, so a
        /// driver without one fails Prepare.
        /// </summary>
        static GenFn _genFramebuffers, _genRenderbuffers, _genBuffers;
        static DeleteFn _deleteFramebuffers, _deleteRenderbuffers, _deleteBuffers;
        static BindFn _bindFramebuffer, _bindRenderbuffer, _bindBuffer;
        static FramebufferTextureFn _framebufferTexture;
        static RenderbufferStorageFn _renderbufferStorage;
        static FramebufferRenderbufferFn _framebufferRenderbuffer;
        static CheckFramebufferFn _checkFramebuffer;
        static BufferDataFn _bufferData;
        static MapBufferFn _mapBuffer;
        static UnmapBufferFn _unmapBuffer;

        /// <summary>
        /// StdCall matches the WINAPI convention of opengl32 on 32-bit Windows; on 64-bit targets
        /// there is only one convention and this attribute changes nothing.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate IntPtr GetStringFn(uint name);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void GetIntegervFn(uint name, out int value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void GenFn(int count, out uint id);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void DeleteFn(int count, ref uint id);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void BindFn(uint target, uint id);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void TexParameteriFn(uint target, uint name, int value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void TexImage2DFn(uint target, int level, int inner, int width, int height, int border, uint format, uint type, IntPtr data);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void PixelStoreiFn(uint name, int value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void UIntFn(uint value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void ReadPixelsFn(int x, int y, int width, int height, uint format, uint type, IntPtr data);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void ClearColorFn(float r, float g, float b, float a);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void FramebufferTextureFn(uint target, uint attachment, uint textureTarget, uint texture, int level);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void RenderbufferStorageFn(uint target, uint format, int width, int height);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void FramebufferRenderbufferFn(uint target, uint attachment, uint renderTarget, uint renderbuffer);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate uint CheckFramebufferFn(uint target);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void BufferDataFn(uint target, IntPtr size, IntPtr data, uint usage);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate IntPtr MapBufferFn(uint target, uint access);
        /// <summary>
        /// glUnmapBuffer returns a one-byte GLboolean, hence the U1 return marshalling.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        delegate bool UnmapBufferFn(uint target);
        /// <summary>
        /// Cdecl delegates whose raw pointers are handed to the core, which calls them from native
        /// code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate UIntPtr CurrentFramebufferFn();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr ProcAddressFn(IntPtr name);

        /// <summary>
        /// Returns _framebuffer as the core's draw target; it is 0 until Size has made the
        /// framebuffer.
        /// </summary>
        internal static readonly CurrentFramebufferFn CurrentFramebuffer = () => (UIntPtr)_framebuffer;
        /// <summary>
        /// Kept in static readonly fields so the delegates stay alive as long as native code holds
        /// the pointers made from them below.
        /// </summary>
        internal static readonly ProcAddressFn ProcAddress = FindProc;

        /// <summary>
        /// The pointers are made once, at type initialisation, and stay valid for the life of the
        /// process.
        /// </summary>
        internal static readonly IntPtr CurrentFramebufferPointer =
            Marshal.GetFunctionPointerForDelegate(CurrentFramebuffer);
        internal static readonly IntPtr ProcAddressPointer =
            Marshal.GetFunctionPointerForDelegate(ProcAddress);

        /// <summary>
        /// A missing entry point throws with its name instead of producing a delegate over a zero
        /// address.
        /// </summary>
        internal static T GetFunction<T>(string name) where T : Delegate {
            var address = Find(name);
            if (address == IntPtr.Zero)
                throw new InvalidOperationException("OpenGL has no " + name);
            return (T)Marshal.GetDelegateForFunctionPointer(address, typeof(T));
        }

        /// <summary>
        /// SetLastError lets Create report Marshal.GetLastWin32Error when the window can't be made.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr CreateWindowExW(uint exStyle, string className, string title,
            uint style, int x, int y, int w, int h, IntPtr parent, IntPtr menu,
            IntPtr instance, IntPtr param);

        [DllImport("user32")] static extern IntPtr GetDC(IntPtr window);
        [DllImport("user32")] static extern int ReleaseDC(IntPtr window, IntPtr dc);
        [DllImport("user32")] static extern bool DestroyWindow(IntPtr window);

        // Gives back the hidden window and its device context when setup fails.
        static void DropWindow() {
            // The DC is released before its window is destroyed; the fields are zeroed so a second
            // call does nothing.
            if (_dc != IntPtr.Zero) ReleaseDC(_window, _dc);
            if (_window != IntPtr.Zero) DestroyWindow(_window);
            _dc = IntPtr.Zero;
            _window = IntPtr.Zero;
        }

        /// <summary>
        /// Sequential layout matches the Win32 PIXELFORMATDESCRIPTOR; Create sets Size to its
        /// marshalled size, as the API requires.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct PixelFormatDescriptor {
            public ushort Size;
            public ushort Version;
            public uint Flags;
            public byte PixelType, ColorBits, RedBits, RedShift, GreenBits, GreenShift;
            public byte BlueBits, BlueShift, AlphaBits, AlphaShift;
            public byte AccumBits, AccumRedBits, AccumGreenBits, AccumBlueBits, AccumAlphaBits;
            public byte DepthBits, StencilBits, AuxBuffers, LayerType, Reserved;
            public uint LayerMask, VisibleMask, DamageMask;
        }
        /// <summary>
        /// ChoosePixelFormat returns a 1-based index, with 0 meaning no match.
        /// </summary>
        [DllImport("gdi32", SetLastError = true)]
        static extern int ChoosePixelFormat(IntPtr dc, ref PixelFormatDescriptor format);
        [DllImport("gdi32", SetLastError = true)]
        static extern bool SetPixelFormat(IntPtr dc, int index, ref PixelFormatDescriptor format);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern IntPtr GetModuleHandle(string name);
        /// <summary>
        /// kernel32 exports GetProcAddress only in ANSI form, hence Ansi with ExactSpelling.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
        static extern IntPtr GetProcAddress(IntPtr module, string name);
        [DllImport("opengl32", SetLastError = true)]
        static extern IntPtr wglCreateContext(IntPtr dc);
        [DllImport("opengl32", SetLastError = true)]
        static extern bool wglDeleteContext(IntPtr context);
        [DllImport("opengl32", SetLastError = true)]
        static extern bool wglMakeCurrent(IntPtr dc, IntPtr context);
        /// <summary>
        /// wglGetProcAddress answers only for the context current on the calling thread, so Windows
        /// lookups must happen while it is current.
        /// </summary>
        [DllImport("opengl32", CharSet = CharSet.Ansi)]
        static extern IntPtr wglGetProcAddress(string name);

        // The context is made exactly once; a failed attempt isn't retried.
        public static bool Prepare() {
            // The lock makes concurrent first calls wait for the one Create instead of building
            // two contexts.
            lock (Lock) {
                if (_tried) return Available;
                _tried = true;
                // Create cleans up what it made before it throws, so here only the message needs
                // keeping.
                try { Create(); }
                catch (Exception ex) { Problem = ex.Message; _context = IntPtr.Zero; }
                return Available;
            }
        }

        /// <summary>
        /// Each failure below frees what exists so far before it throws; _context is assigned only
        /// after everything worked, so Available can't turn true early.
        /// </summary>
        static void Create() {
            if (!IxbeLia.Core.HostOS.IsWindows) { CreateSdl(); return; }

            // STATIC is a built-in window class, so no class has to be registered for this window.
            _window = CreateWindowExW(0, "STATIC", "IxbeLia console",
                unchecked((uint)0x80000000) /* WS_POPUP - never shown */,
                0, 0, 16, 16, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (_window == IntPtr.Zero)
                throw new InvalidOperationException("No hidden window (error " + Marshal.GetLastWin32Error() + ")");
            _dc = GetDC(_window);

            const uint DrawToWindow = 0x00000004, SupportOpenGl = 0x00000020, DoubleBuffer = 0x00000001;
            var format = new PixelFormatDescriptor {
                Size = (ushort)Marshal.SizeOf(typeof(PixelFormatDescriptor)), Version = 1,
                Flags = DrawToWindow | SupportOpenGl | DoubleBuffer,
                ColorBits = 32, AlphaBits = 8, DepthBits = 24, StencilBits = 8
            };
            int index = ChoosePixelFormat(_dc, ref format);
            // The error text is captured before DropWindow, whose Win32 calls could overwrite the
            // last error.
            if (index == 0 || !SetPixelFormat(_dc, index, ref format)) {
                var problem = "No OpenGL pixel format (error " + Marshal.GetLastWin32Error() + ")";
                DropWindow();
                throw new InvalidOperationException(problem);
            }

            var context = wglCreateContext(_dc);
            if (context == IntPtr.Zero) {
                var problem = "No OpenGL context (error " + Marshal.GetLastWin32Error() + ")";
                DropWindow();
                throw new InvalidOperationException(problem);
            }

            // The context must be current before LoadFunctions, because wglGetProcAddress only
            // resolves for the current context.
            if (!wglMakeCurrent(_dc, context)) {
                wglDeleteContext(context);
                var problem = "Couldn't use the OpenGL context (error " + Marshal.GetLastWin32Error() + ")";
                DropWindow();
                throw new InvalidOperationException(problem);
            }
            try {
                // Set before CheckVersion because the first functions it loads, such as
                // glGetString, are GL 1.1 and only found through this module.
                _opengl = GetModuleHandle("opengl32.dll");
                CheckVersion();
            } catch {
                wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);
                wglDeleteContext(context);
                DropWindow();
                throw;
            }
            // The context is left not current on this thread; Bind makes it current when it's
            // needed.
            wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);
            _context = context;
        }

        // The context on other systems. The window and the context come
        // from SDL2; the framebuffer, the PBO read and the core's entry
        // points work the same way as on Windows.
        static void CreateSdl() {
            var isMac = IxbeLia.Core.HostOS.IsMac;
            // The SDL window and context are made in one step; if CheckVersion fails, both are
            // destroyed before the exception goes on.
            IxbeLia.Fna.FnaGl.Create(isMac, out _window, out var context);
            try { CheckVersion(); }
            catch { IxbeLia.Fna.FnaGl.Destroy(_window, context); throw; }
            // A zero context through MakeCurrent is how this class releases the SDL context;
            // Release does the same.
            IxbeLia.Fna.FnaGl.MakeCurrent(_window, IntPtr.Zero);
            _context = context;
        }

        // SDL's event queue is the only place its window is serviced.
        public static void Pump() {
            // On Windows this does nothing; elsewhere it only runs once a window exists.
            if (!IxbeLia.Core.HostOS.IsWindows && _window != IntPtr.Zero)
                IxbeLia.Fna.FnaGl.Pump();
        }

        // Only the major version counts: anything before 3 has no
        // framebuffer objects.
        static void CheckVersion() {
            // Loading comes first because glGetString is itself one of the loaded entry points.
            LoadFunctions();

            var version = Text(GlVersion);
            Renderer = (Text(GlVendor) + " " + Text(GlRenderer) + " (OpenGL " + version + ")").Trim();

            // Leading digits form the major number: "4.6.0 vendor" gives 4, "10.1" gives 10, and
            // an empty string or one starting with a letter gives 0 and fails.
            int major = 0;
            foreach (var c in version) { if (!char.IsDigit(c)) break; major = major * 10 + (c - '0'); }
            if (major < 3)
                throw new InvalidOperationException("OpenGL 3 is needed, this PC has " + (version.Length > 0 ? version : "none"));
        }

        static string Text(uint name) {
            var pointer = glGetString(name);
            // A null from glGetString becomes an empty string, so Renderer and the version check
            // never see null.
            return pointer == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(pointer) ?? "";
        }

        /// <summary>
        /// Each GetFunction throws on a missing name, so the first absent entry point aborts Create
        /// and ends up in Problem.
        /// </summary>
        static void LoadFunctions() {
            glGetString = GetFunction<GetStringFn>("glGetString");
            glGetIntegerv = GetFunction<GetIntegervFn>("glGetIntegerv");
            glGenTextures = GetFunction<GenFn>("glGenTextures");
            glDeleteTextures = GetFunction<DeleteFn>("glDeleteTextures");
            glBindTexture = GetFunction<BindFn>("glBindTexture");
            glTexParameteri = GetFunction<TexParameteriFn>("glTexParameteri");
            glTexImage2D = GetFunction<TexImage2DFn>("glTexImage2D");
            glPixelStorei = GetFunction<PixelStoreiFn>("glPixelStorei");
            glReadBuffer = GetFunction<UIntFn>("glReadBuffer");
            glReadPixels = GetFunction<ReadPixelsFn>("glReadPixels");
            glClearColor = GetFunction<ClearColorFn>("glClearColor");
            glClear = GetFunction<UIntFn>("glClear");

            _genFramebuffers = GetFunction<GenFn>("glGenFramebuffers");
            _genRenderbuffers = GetFunction<GenFn>("glGenRenderbuffers");
            _genBuffers = GetFunction<GenFn>("glGenBuffers");
            _deleteFramebuffers = GetFunction<DeleteFn>("glDeleteFramebuffers");
            _deleteRenderbuffers = GetFunction<DeleteFn>("glDeleteRenderbuffers");
            _deleteBuffers = GetFunction<DeleteFn>("glDeleteBuffers");
            _bindFramebuffer = GetFunction<BindFn>("glBindFramebuffer");
            _bindRenderbuffer = GetFunction<BindFn>("glBindRenderbuffer");
            _bindBuffer = GetFunction<BindFn>("glBindBuffer");
            _framebufferTexture = GetFunction<FramebufferTextureFn>("glFramebufferTexture2D");
            _renderbufferStorage = GetFunction<RenderbufferStorageFn>("glRenderbufferStorage");
            _framebufferRenderbuffer = GetFunction<FramebufferRenderbufferFn>("glFramebufferRenderbuffer");
            _checkFramebuffer = GetFunction<CheckFramebufferFn>("glCheckFramebufferStatus");
            _bufferData = GetFunction<BufferDataFn>("glBufferData");
            _mapBuffer = GetFunction<MapBufferFn>("glMapBuffer");
            _unmapBuffer = GetFunction<UnmapBufferFn>("glUnmapBuffer");
        }

        static IntPtr Find(string name) {
            // Outside Windows, SDL2 looks the entry points up.
            if (!IxbeLia.Core.HostOS.IsWindows)
                return IxbeLia.Fna.FnaGl.ProcAddress(name);

            var address = wglGetProcAddress(name);
            // Widened to 64 bits so the range test below works for both pointer sizes; a result
            // from -1 through 3 counts as not found and falls back to opengl32.dll's exports, or
            // to zero if the module handle isn't known yet.
            long value = address.ToInt64();

            // The GL 1.1 entry points aren't in wglGetProcAddress's table -
            // they are in opengl32.dll itself.
            if (value >= -1 && value <= 3)
                address = _opengl != IntPtr.Zero ? GetProcAddress(_opengl, name) : IntPtr.Zero;

            return address;
        }

        static IntPtr FindProc(IntPtr name) {
            // Any failure becomes a zero address, so no managed exception is thrown back into the
            // core's native caller.
            try { return Find(Marshal.PtrToStringAnsi(name)); }
            catch { return IntPtr.Zero; }
        }

        // --- the core draws into this ---

        public static bool Bind() {
            // Makes the context current on the calling thread; false when Prepare failed or the
            // platform call refused. Size, Read and FreeTargets need it to be current.
            return Available &&
                (IxbeLia.Core.HostOS.IsWindows
                    ? wglMakeCurrent(_dc, _context)
                    : IxbeLia.Fna.FnaGl.MakeCurrent(_window, _context));
        }
        public static void Release() {
            // Does nothing when there is no context, so it pairs with a failed Bind without harm.
            if (!Available) return;
            if (IxbeLia.Core.HostOS.IsWindows) wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);
            else IxbeLia.Fna.FnaGl.MakeCurrent(_window, IntPtr.Zero);
        }

        /// <summary>
        /// The core's framebuffer with its colour texture and depth-stencil renderbuffer;
        /// _framebuffer being 0 means none exists, which Size and FreeTargets check.
        /// </summary>
        static uint _framebuffer, _texture, _depth;
        // Two pack buffers, used in turn, so each picture is mapped a frame
        // after it was read. They are kept at the largest size asked for.
        static readonly uint[] _packs = new uint[2];
        /// <summary>
        /// Byte size each pack buffer has now; Read only grows it.
        /// </summary>
        static int _packBytes;
        /// <summary>
        /// Size of the allocated targets; Read clamps each request to it.
        /// </summary>
        static int _width, _height;
        /// <summary>
        /// Index, 0 or 1, of the pack buffer the next glReadPixels fills; Read flips it every call.
        /// </summary>
        static int _pack;

        // What the next pack will bring back. It isn't this frame's picture:
        // glReadPixels queued first, and the GPU did the copy while the core
        // ran the next frame.
        static int _waitingW, _waitingH;

        public static void Size(int width, int height) {
            // With targets at 240×160, asking for 160×240 grows only the height and gives 240×240;
            // asking for 200×100 returns here and changes nothing.
            if (_framebuffer != 0 && width <= _width && height <= _height) return;

            // It only ever grows, so a smaller picture doesn't re-make the
            // targets.
            width = Math.Max(width, _width);
            height = Math.Max(height, _height);

            // The object names are made once; later growth only reallocates their storage.
            if (_framebuffer == 0) {
                _genFramebuffers(1, out _framebuffer);
                glGenTextures(1, out _texture);
                _genRenderbuffers(1, out _depth);
                _genBuffers(1, out _packs[0]);
                _genBuffers(1, out _packs[1]);
            }

            // Saved because binding to FramebufferTarget below changes both the draw and the read
            // binding.
            glGetIntegerv(DrawFramebufferBinding, out var oldDraw);
            glGetIntegerv(ReadFramebufferBinding, out var oldRead);

            glBindTexture(Texture2D, _texture);
            glTexParameteri(Texture2D, TextureMinFilter, (int)Nearest);
            glTexParameteri(Texture2D, TextureMagFilter, (int)Nearest);
            // A null data pointer allocates storage without uploading anything, which drops the
            // old contents, so the clear below is needed.
            glTexImage2D(Texture2D, 0, (int)Rgba, width, height, 0, Rgba, UnsignedByte, IntPtr.Zero);
            glBindTexture(Texture2D, 0);

            _bindRenderbuffer(RenderbufferTarget, _depth);
            // The depth-stencil storage always matches the colour texture's size.
            _renderbufferStorage(RenderbufferTarget, Depth24Stencil8, width, height);
            _bindRenderbuffer(RenderbufferTarget, 0);

            _bindFramebuffer(FramebufferTarget, _framebuffer);
            _framebufferTexture(FramebufferTarget, ColorAttachment0, Texture2D, _texture, 0);
            _framebufferRenderbuffer(FramebufferTarget, DepthStencilAttachment, RenderbufferTarget, _depth);
            // A failed check throws out of Size, leaving _width and _height at their old values.
            var status = _checkFramebuffer(FramebufferTarget);
            if (status != FramebufferComplete)
                throw new InvalidOperationException("The framebuffer isn't usable (0x" + status.ToString("x") + ")");

            // The new targets start out black.
            glClearColor(0f, 0f, 0f, 1f);
            // Clears _framebuffer, which the FramebufferTarget bind above made the draw target.
            glClear(ColorBufferBit | DepthBufferBit | StencilBufferBit);

            // The framebuffers bound before are put back as they were.
            _bindFramebuffer(DrawFramebuffer, (uint)oldDraw);
            _bindFramebuffer(ReadFramebuffer, (uint)oldRead);

            _width = width;
            _height = height;
            // A copy queued at the old size is dropped, so the next Read returns nothing.
            _waitingW = 0;
            _waitingH = 0;
        }

        // This frame's ask goes in, and whatever the GPU finished copying a
        // frame ago comes back. The first call, or a size change, comes back
        // empty - there is nothing to show yet.
        public static unsafe bool Read(int width, int height, bool bottomLeft,
            ref uint[] into, out int gotWidth, out int gotHeight) {
            // The request is clamped to the targets: with 256×224 targets, a 240×160 ask reads
            // 240×160, and before any Size both clamp to 0 and it returns false right away.
            gotWidth = 0;
            gotHeight = 0;
            width = Math.Min(width, _width);
            height = Math.Min(height, _height);
            if (width <= 0 || height <= 0) return false;

            // The caller's read framebuffer, pack buffer and pack settings are saved here and put
            // back before returning.
            glGetIntegerv(ReadFramebufferBinding, out var oldRead);
            glGetIntegerv(PixelPackBufferBinding, out var oldPack);
            glGetIntegerv(PackAlignment, out var oldAlignment);
            glGetIntegerv(PackRowLength, out var oldRowLength);

            // Four bytes per pixel: a 240×160 read needs 153600 bytes.
            int bytes = width * height * 4;
            // Both buffers are regrown together; glBufferData with no data discards their
            // contents, so the pending frame is forgotten as well.
            if (bytes > _packBytes) {
                foreach (var buffer in _packs) {
                    _bindBuffer(PixelPackBuffer, buffer);
                    _bufferData(PixelPackBuffer, (IntPtr)bytes, IntPtr.Zero, StreamRead);
                }
                _packBytes = bytes;
                _waitingW = 0;
                _waitingH = 0;
            }

            _bindFramebuffer(ReadFramebuffer, _framebuffer);
            glReadBuffer(ColorAttachment0);

            // The picture has no padding - each row is the width, 4 bytes
            // to a pixel.
            glPixelStorei(PackAlignment, 4);
            glPixelStorei(PackRowLength, 0);
            // With a pack buffer bound, glReadPixels' last argument is an offset into that buffer,
            // so the call queues the copy instead of waiting for it.
            _bindBuffer(PixelPackBuffer, _packs[_pack]);
            glReadPixels(0, 0, width, height, Rgba, UnsignedByte, IntPtr.Zero);

            // The one that went in last is the one that comes back now.
            int previous = _pack ^ 1;
            bool took = false;
            // Non-zero only when the previous call queued a copy that no resize has since
            // discarded.
            if (_waitingW > 0) {
                _bindBuffer(PixelPackBuffer, _packs[previous]);
                // Mapping waits for that copy if the GPU hasn't finished it; a zero result leaves
                // into untouched and the method returns false.
                var mapped = _mapBuffer(PixelPackBuffer, ReadOnly);
                if (mapped != IntPtr.Zero) {
                    int w = _waitingW, h = _waitingH;
                    // A big enough array is reused, and its rows are w pixels wide; anything past
                    // w*h is left as it was.
                    if (into == null || into.Length < w * h) into = new uint[w * h];

                    var source = (uint*)(void*)mapped;
                    fixed (uint* destination = into) {
                        for (int y = 0; y < h; y++) {
                            // GL's rows run upward from the bottom; with bottomLeft, output row y
                            // takes source row h-1-y, so for h = 160 output row 0 comes from row
                            // 159.
                            uint* row = source + (bottomLeft ? h - 1 - y : y) * w;
                            uint* line = destination + y * w;
                            // The bytes R, G, B, A read as a uint on a little-endian machine put
                            // alpha in the top byte, so this makes every pixel opaque.
                            for (int x = 0; x < w; x++) line[x] = row[x] | 0xFF000000;
                        }
                    }
                    _unmapBuffer(PixelPackBuffer);
                    gotWidth = w;
                    gotHeight = h;
                    took = true;
                }
            }

            // This call's size is what the next call will map, and the flip sends the next
            // glReadPixels into the buffer just read.
            _waitingW = width;
            _waitingH = height;
            _pack = previous;

            // The saved state is put back in the same order it was read, so the core's bindings
            // survive the copy.
            _bindBuffer(PixelPackBuffer, (uint)oldPack);
            _bindFramebuffer(ReadFramebuffer, (uint)oldRead);
            glPixelStorei(PackAlignment, oldAlignment);
            glPixelStorei(PackRowLength, oldRowLength);
            return took;
        }

        public static void FreeTargets() {
            // Needs the context current; afterwards Read returns false until Size builds new
            // targets, and the context itself stays.
            if (_framebuffer == 0) return;
            _deleteFramebuffers(1, ref _framebuffer);
            glDeleteTextures(1, ref _texture);
            _deleteRenderbuffers(1, ref _depth);
            _deleteBuffers(1, ref _packs[0]);
            _deleteBuffers(1, ref _packs[1]);
            // With the names zeroed, CurrentFramebuffer reports 0 and the next Size makes fresh
            // objects.
            _framebuffer = _texture = _depth = 0;
            _packs[0] = _packs[1] = 0;
            _packBytes = 0;
            _width = _height = 0;
            _waitingW = _waitingH = 0;
        }
    }
}
