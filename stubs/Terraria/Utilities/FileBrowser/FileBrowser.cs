// Stand-in for the game's FileBrowser: the open and save dialogs, asked of the native file dialog
// library (nativefiledialog). Where that library is missing, no dialog opens and nothing is picked.
using System;
using System.Linq;

namespace Terraria.Utilities.FileBrowser
{
	public struct ExtensionFilter
	{
		public string Name;
		public string[] Extensions;

		public ExtensionFilter(string filterName, params string[] filterExtensions)
		{
			Name = filterName;
			Extensions = filterExtensions;
		}
	}

	public static class FileBrowser
	{
		public static string OpenFilePanel(string title, string extension) => OpenFilePanel(title, new[] { new ExtensionFilter("", extension) });

		public static string OpenFilePanel(string title, params ExtensionFilter[] extensions)
			=> Ask(() => nativefiledialog.NFD_OpenDialog(FilterList(extensions), null, out string path) == nativefiledialog.nfdresult_t.NFD_OKAY ? path : null);

		public static string OpenFileSavePanel(string title, string extension)
			=> Ask(() => nativefiledialog.NFD_SaveDialog(FilterList(new[] { new ExtensionFilter("", extension) }), null, out string path) == nativefiledialog.nfdresult_t.NFD_OKAY ? path : null);

		private static string FilterList(ExtensionFilter[] extensions)
		{
			string list = string.Join(";", (extensions ?? new ExtensionFilter[0]).Select(f => string.Join(",", f.Extensions.Where(e => e != "*"))).Where(f => f.Length > 0));
			return list.Length > 0 ? list : null;
		}

		private static string Ask(Func<string> dialog)
		{
			try
			{
				return dialog();
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException)
			{
				return null;
			}
		}
	}
}
