using System.Linq;

namespace IxbeLia.Core
{
	/// <summary>A named group of file extensions for a file dialog. No extensions, or "*", means all files.</summary>
	public sealed class FileFilter
	{
		public readonly string Name;
		public readonly string[] Extensions;

		public FileFilter(string name, params string[] extensions)
		{
			Name = name;
			Extensions = extensions.Select(e => e.TrimStart('*', '.').Length == 0 && e.IndexOf('*') >= 0 ? "*" : e.TrimStart('*', '.').ToLowerInvariant()).Where(e => e.Length > 0).ToArray();
		}

		public bool AllFiles => Extensions.Length == 0 || Extensions.Contains("*");
	}
}
