using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Terraria;

namespace IxbeLia.Core
{
	/// <summary>
	/// The user's desktop: its folders, file dialogs, opening files and links, and the clipboard, on
	/// Windows and on other systems.
	/// </summary>
	public static class Desktop
	{
		/// <summary>
		/// The native handle of the game window that dialogs are owned by, or zero when it cannot be
		/// reached or the host is not Windows.
		/// </summary>
		public static IntPtr WindowHandle
		{
			get
			{
				try
				{
					var window = Main.instance?.Window;
					var handle = window != null ? window.Handle : IntPtr.Zero;
					if (handle == IntPtr.Zero || !HostOS.IsWindows) return IntPtr.Zero;
					return Engine.IsXna ? handle : IxbeLia.Fna.FnaBridge.WindowHwnd(handle);
				}
				catch { return IntPtr.Zero; }
			}
		}

		public static string Pictures => Folder(Environment.SpecialFolder.MyPictures);
		public static string Documents => Folder(Environment.SpecialFolder.MyDocuments);

		static string Folder(Environment.SpecialFolder folder)
		{
			try
			{
				string path = Environment.GetFolderPath(folder);
				if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) return path;
			}
			catch { }
			return Environment.GetEnvironmentVariable("HOME") ?? "";
		}

		/// <summary>
		/// Dialogs run off the game thread so the game keeps running behind a modal dialog. A
		/// single-threaded apartment is required on Windows.
		/// </summary>
		public static void OpenFiles(string title, FileFilter[] filters, bool multiple, string folder,
			Action<string[]> done)
		{
			Run(() =>
			{
				string[] chosen = HostOS.IsWindows
					? WindowsDialogs.Open(title, filters, multiple, folder, WindowHandle)
					: UnixDialogs.Open(title, filters, multiple, folder);
				return chosen != null && chosen.Length > 0 ? chosen : null;
			}, done);
		}

		/// <summary>The single file that <see cref="OpenFiles"/> would have returned, or null.</summary>
		public static void OpenFile(string title, FileFilter[] filters, string folder, Action<string> done)
			=> OpenFiles(title, filters, false, folder, files => done(files?.FirstOrDefault()));

		public static void SaveFile(string title, string defaultName, FileFilter[] filters, string folder,
			Action<string> done)
		{
			Run(() => HostOS.IsWindows
				? WindowsDialogs.Save(title, defaultName, filters, folder, WindowHandle)
				: UnixDialogs.Save(title, defaultName, filters, folder), done);
		}

		static void Run<T>(Func<T> dialog, Action<T> done) where T : class
		{
			var thread = new Thread(() =>
			{
				T result = null;
				try { result = dialog(); }
				catch (Exception ex) { ClientLog.LogException(ex); }
				// Handed back on the game thread.
				Main.QueueMainThreadAction(() => done(result));
			});
			if (HostOS.IsWindows) thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		static string Quote(string argument) => "\"" + argument.Replace("\"", "\\\"") + "\"";

		/// <summary>Opens a file or URL with the platform's handler, and a folder in its file manager.</summary>
		public static void Open(string pathOrUrl)
		{
			try
			{
				switch (HostOS.Kind)
				{
					case HostKind.Windows:
						if (Directory.Exists(pathOrUrl))
							Process.Start("explorer.exe", "\"" + pathOrUrl + "\"");
						else
							Process.Start(new ProcessStartInfo(pathOrUrl) { UseShellExecute = true });
						break;
					case HostKind.Mac:
						Process.Start("open", Quote(pathOrUrl));
						break;
					default:
						Process.Start("xdg-open", Quote(pathOrUrl));
						break;
				}
			}
			catch (Exception ex) { ClientLog.LogException(ex); }
		}

		/// <summary>Selects a file in its folder rather than just opening the folder.</summary>
		public static void Reveal(string file)
		{
			try
			{
				switch (HostOS.Kind)
				{
					case HostKind.Windows:
						Process.Start("explorer.exe", "/select,\"" + file + "\"");
						break;
					case HostKind.Mac:
						Process.Start("open", "-R " + Quote(file));
						break;
					default:
						Open(Path.GetDirectoryName(file));
						break;
				}
			}
			catch (Exception ex) { ClientLog.LogException(ex); }
		}

		public static string ClipboardText
		{
			get
			{
				try
				{
					return Engine.IsXna ? WindowsClipboard.Text() : IxbeLia.Fna.FnaBridge.ClipboardText;
				}
				catch { return ""; }
			}
			set
			{
				try
				{
					if (Engine.IsXna) WindowsClipboard.SetText(value ?? "");
					else IxbeLia.Fna.FnaBridge.ClipboardText = value ?? "";
				}
				catch (Exception ex) { ClientLog.LogException(ex); }
			}
		}

		public static bool HasClipboardText
		{
			get
			{
				try { return Engine.IsXna ? WindowsClipboard.HasText() : IxbeLia.Fna.FnaBridge.HasClipboardText; }
				catch { return false; }
			}
		}

		public static bool HasClipboardImage
		{
			get
			{
				try
				{
					if (HostOS.IsWindows) return WindowsClipboard.HasImage();
					return IxbeLia.Fna.FnaBridge.HasClipboardData("image/png")
						|| IxbeLia.Fna.FnaBridge.HasClipboardData("image/jpeg")
						|| IxbeLia.Fna.FnaBridge.HasClipboardData("image/bmp");
				}
				catch { return false; }
			}
		}

		/// <summary>The clipboard's image, decoded into its own buffer, or null.</summary>
		public static Pixels ClipboardImage()
		{
			try
			{
				if (HostOS.IsWindows) return WindowsClipboard.Image();
				foreach (string mime in new[] { "image/png", "image/jpeg", "image/bmp", "image/gif" })
				{
					byte[] data = ClipboardData(mime);
					if (data == null || data.Length == 0) continue;
					var pixels = Pixels.TryDecode(data);
					if (pixels != null) return pixels;
				}
			}
			catch (Exception ex) { ClientLog.LogException(ex); }
			return null;
		}

		public static byte[] ClipboardPng() => ClipboardImage()?.ToPng();

		/// <summary>Puts an image on the clipboard as PNG with a DIB fallback.</summary>
		public static void SetClipboardImage(Pixels pixels)
		{
			try
			{
				if (HostOS.IsWindows) WindowsClipboard.SetImage(pixels);
				else IxbeLia.Fna.FnaBridge.SetClipboardPng(pixels.ToPng());
			}
			catch (Exception ex) { ClientLog.LogException(ex); }
		}

		/// <summary>Files copied in a file manager, as paths.</summary>
		public static string[] ClipboardFiles()
		{
			try
			{
				if (HostOS.IsWindows) return WindowsClipboard.Files();
				byte[] data = ClipboardData("text/uri-list");
				if (data == null) return new string[0];
				// text/uri-list is one file:// URI per line.
				var paths = new List<string>();
				foreach (string line in System.Text.Encoding.UTF8.GetString(data).Split('\n'))
				{
					string uri = line.Trim().TrimEnd('\0');
					if (!uri.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) continue;
					try
					{
						string path = Uri.UnescapeDataString(new Uri(uri).AbsolutePath);
						if (File.Exists(path) || Directory.Exists(path)) paths.Add(path);
					}
					catch { }
				}
				return paths.ToArray();
			}
			catch { return new string[0]; }
		}

		static byte[] ClipboardData(string mime) => IxbeLia.Fna.FnaBridge.ClipboardData(mime);
	}
}
