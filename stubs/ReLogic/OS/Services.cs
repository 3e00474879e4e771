// Stand-in for ReLogic's per-system services. The clipboard goes through SDL (the FNA stand-in
// keeps it in memory); paths follow each system's conventions; a URL opens with the system's
// opener.
using System;
using System.Diagnostics;
using System.IO;
using SDL3;

namespace ReLogic.OS.Linux
{
	public class Clipboard : IClipboard
	{
		public string Value
		{
			get => MultiLineValue.Replace("\r", "").Replace("\n", "");
			set => SDL.SDL_SetClipboardText(value ?? "");
		}

		public string MultiLineValue => SDL.SDL_HasClipboardText() ? SDL.SDL_GetClipboardText() : "";
	}

	/// <summary>$XDG_DATA_HOME, else ~/.local/share.</summary>
	public class PathService : IPathService
	{
		public string GetStoragePath(string subfolder)
		{
			string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			if (string.IsNullOrEmpty(data)) data = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".local", "share");
			return Path.Combine(data, subfolder);
		}

		public void OpenURL(string url) => Process.Start("xdg-open", "\"" + url.Replace("\"", "%22") + "\"");
	}

	public class WindowService : IWindowService
	{
	}
}

namespace ReLogic.OS.OSX
{
	public class PathService : IPathService
	{
		public string GetStoragePath(string subfolder) =>
			Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", "Library", "Application Support", subfolder);

		public void OpenURL(string url) => Process.Start("open", "\"" + url.Replace("\"", "%22") + "\"");
	}

	public class WindowService : IWindowService
	{
	}
}

namespace ReLogic.OS.Windows
{
	public class PathService : IPathService
	{
		public string GetStoragePath(string subfolder) =>
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Games", subfolder);

		public void OpenURL(string url) => Process.Start(url);
	}
}
