// Stand-in for FNA's SDL3 binding: plain managed functions in place of the native library. There
// is no window, video or event source, so those calls give neutral answers (no window, no
// context, false where SDL reports a failure). The clipboard is kept in memory: text, or data
// offered through a callback under a list of MIME types, as SDL keeps it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SDL3
{
	public static unsafe class SDL
	{
		[Flags] public enum SDL_InitFlags : uint { SDL_INIT_VIDEO = 0x20 }
		[Flags] public enum SDL_WindowFlags : ulong { SDL_WINDOW_OPENGL = 0x2, SDL_WINDOW_HIDDEN = 0x8, SDL_WINDOW_MAXIMIZED = 0x80 }
		public enum SDL_PixelFormat : uint { SDL_PIXELFORMAT_ABGR8888 = 0x16762004 }
		public enum SDL_EventType : uint { SDL_EVENT_MOUSE_WHEEL = 0x403, SDL_EVENT_DROP_FILE = 0x1000, SDL_EVENT_DROP_BEGIN = 0x1002, SDL_EVENT_DROP_COMPLETE = 0x1003 }
		public enum SDL_GLAttr { SDL_GL_DEPTH_SIZE = 6, SDL_GL_STENCIL_SIZE = 7, SDL_GL_CONTEXT_MAJOR_VERSION = 17, SDL_GL_CONTEXT_MINOR_VERSION = 18, SDL_GL_CONTEXT_FLAGS = 19, SDL_GL_CONTEXT_PROFILE_MASK = 20 }
		public enum SDL_GLProfile { SDL_GL_CONTEXT_PROFILE_CORE = 1 }
		public enum SDL_GLContextFlag { SDL_GL_CONTEXT_FORWARD_COMPATIBLE_FLAG = 2 }
		[Flags] public enum SDL_MessageBoxFlags : uint { }
		[Flags] public enum SDL_MessageBoxButtonFlags : uint { SDL_MESSAGEBOX_BUTTON_RETURNKEY_DEFAULT = 1, SDL_MESSAGEBOX_BUTTON_ESCAPEKEY_DEFAULT = 2 }

		public struct SDL_MouseWheelEvent { public float y; }
		public struct SDL_DropEvent { public byte* data; }

		[StructLayout(LayoutKind.Explicit, Size = 128)]
		public struct SDL_Event
		{
			[FieldOffset(0)] public uint type;
			[FieldOffset(0)] public SDL_MouseWheelEvent wheel;
			[FieldOffset(0)] public SDL_DropEvent drop;
		}

		public struct SDL_MessageBoxButtonData
		{
			public SDL_MessageBoxButtonFlags flags;
			public int buttonID;
			public byte* text;
		}

		public struct SDL_MessageBoxData
		{
			public SDL_MessageBoxFlags flags;
			public IntPtr window;
			public byte* title;
			public byte* message;
			public int numbuttons;
			public SDL_MessageBoxButtonData* buttons;
			public IntPtr colorScheme;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool SDL_EventFilter(IntPtr userdata, SDL_Event* evt);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr SDL_ClipboardDataCallback(IntPtr userdata, byte* mime_type, IntPtr size);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void SDL_ClipboardCleanupCallback(IntPtr userdata);

		private const string NoVideo = "No video device: the stand-in has no display";
		private static string error = "";

		public static string SDL_GetError() => error;

		// Video and windows: none.
		public static bool SDL_InitSubSystem(SDL_InitFlags flags) { error = NoVideo; return false; }
		public static void SDL_QuitSubSystem(SDL_InitFlags flags) { }
		/// <summary>
		/// Always fails here and leaves NoVideo as the error, where SDL would open a window and
		/// return its handle.
		/// </summary>
		public static IntPtr SDL_CreateWindow(string title, int w, int h, SDL_WindowFlags flags) { error = NoVideo; return IntPtr.Zero; }
		public static void SDL_DestroyWindow(IntPtr window) { }
		public static uint SDL_GetWindowProperties(IntPtr window) => 0;
		public static IntPtr SDL_GetPointerProperty(uint props, string name, IntPtr default_value) => default_value;
		public static bool SDL_MaximizeWindow(IntPtr window) => false;
		public static SDL_WindowFlags SDL_GetWindowFlags(IntPtr window) => 0;
		public static bool SDL_GetWindowSize(IntPtr window, out int w, out int h) { w = h = 0; return false; }
		public static IntPtr SDL_CreateSurfaceFrom(int width, int height, SDL_PixelFormat format, IntPtr pixels, int pitch) => IntPtr.Zero;
		public static bool SDL_SetWindowIcon(IntPtr window, IntPtr icon) => false;
		public static void SDL_DestroySurface(IntPtr surface) { }
		/// <summary>
		/// Shows nothing and gives -1 as the button, where SDL would show a dialog and wait until a
		/// button is picked.
		/// </summary>
		public static bool SDL_ShowMessageBox(ref SDL_MessageBoxData messageboxdata, out int buttonid) { buttonid = -1; error = NoVideo; return false; }
		/// <summary>
		/// Reports success without storing anything, whereas SDL records the attribute for the next
		/// GL context it creates.
		/// </summary>
		public static bool SDL_GL_SetAttribute(SDL_GLAttr attr, int value) => true;
		public static IntPtr SDL_GL_CreateContext(IntPtr window) { error = NoVideo; return IntPtr.Zero; }
		public static bool SDL_GL_MakeCurrent(IntPtr window, IntPtr context) => false;
		public static bool SDL_GL_DestroyContext(IntPtr context) => false;
		public static IntPtr SDL_GL_GetProcAddress(string proc) => IntPtr.Zero;

		// Events: nothing produces any, so watchers are never called.
		public static bool SDL_AddEventWatch(SDL_EventFilter filter, IntPtr userdata) => true;
		public static void SDL_SetEventEnabled(uint type, bool enabled) { }
		public static void SDL_PumpEvents() { }

		/// <summary>
		/// Frees with Marshal.FreeHGlobal, so it only matches memory from Marshal.AllocHGlobal, as
		/// SDL_GetClipboardData here allocates; SDL's own SDL_free gives back memory from SDL's
		/// allocator.
		/// </summary>
		public static void SDL_free(IntPtr mem) { if (mem != IntPtr.Zero) Marshal.FreeHGlobal(mem); }

		// The clipboard holds either text or data offered through a callback, never both.
		private static readonly object clipboardLock = new object();
		private static string clipboardText;
		private static SDL_ClipboardDataCallback dataCallback;
		private static SDL_ClipboardCleanupCallback cleanupCallback;
		private static IntPtr dataUserdata;
		private static readonly List<string> mimeTypes = new List<string>();

		private static void ClearClipboard()
		{
			SDL_ClipboardCleanupCallback cleanup = cleanupCallback;
			IntPtr userdata = dataUserdata;
			clipboardText = null;
			dataCallback = null;
			cleanupCallback = null;
			dataUserdata = IntPtr.Zero;
			mimeTypes.Clear();
			cleanup?.Invoke(userdata);
		}

		public static bool SDL_SetClipboardText(string text)
		{
			lock (clipboardLock) { ClearClipboard(); clipboardText = text ?? ""; }
			return true;
		}

		public static bool SDL_HasClipboardText() { lock (clipboardLock) return !string.IsNullOrEmpty(clipboardText); }

		public static string SDL_GetClipboardText() { lock (clipboardLock) return clipboardText ?? ""; }

		/// <summary>mime_types points at num_mime_types pointers to NUL-terminated UTF-8 names.</summary>
		public static bool SDL_SetClipboardData(SDL_ClipboardDataCallback callback, SDL_ClipboardCleanupCallback cleanup, IntPtr userdata, IntPtr mime_types, UIntPtr num_mime_types)
		{
			lock (clipboardLock)
			{
				ClearClipboard();
				if (callback == null) return true;
				for (int i = 0; i < (int)(ulong)num_mime_types; i++)
				{
					byte* name = (byte*)Marshal.ReadIntPtr(mime_types, i * IntPtr.Size);
					int length = 0;
					while (name[length] != 0) length++;
					mimeTypes.Add(Encoding.UTF8.GetString(name, length));
				}
				dataCallback = callback;
				cleanupCallback = cleanup;
				dataUserdata = userdata;
			}
			return true;
		}

		public static bool SDL_HasClipboardData(string mime_type) { lock (clipboardLock) return dataCallback != null && mimeTypes.Contains(mime_type); }

		/// <summary>A copy of what the callback offers under mime_type, freed by the caller with SDL_free.</summary>
		public static IntPtr SDL_GetClipboardData(string mime_type, out UIntPtr size)
		{
			size = UIntPtr.Zero;
			lock (clipboardLock)
			{
				if (dataCallback == null || !mimeTypes.Contains(mime_type)) return IntPtr.Zero;
				byte[] name = Encoding.UTF8.GetBytes(mime_type + "\0");
				IntPtr length = Marshal.AllocHGlobal(IntPtr.Size);
				try
				{
					Marshal.WriteIntPtr(length, IntPtr.Zero);
					IntPtr data;
					fixed (byte* mime = name) data = dataCallback(dataUserdata, mime, length);
					long count = (long)Marshal.ReadIntPtr(length);
					if (data == IntPtr.Zero || count <= 0) return IntPtr.Zero;
					byte[] bytes = new byte[count];
					Marshal.Copy(data, bytes, 0, bytes.Length);
					IntPtr copy = Marshal.AllocHGlobal(bytes.Length);
					Marshal.Copy(bytes, 0, copy, bytes.Length);
					size = (UIntPtr)(ulong)count;
					return copy;
				}
				finally { Marshal.FreeHGlobal(length); }
			}
		}
	}
}
