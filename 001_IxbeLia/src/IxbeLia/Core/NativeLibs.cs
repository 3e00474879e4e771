/*
 * Native libraries embedded as manifest resources named "IxbeLia.Native." + Rid + "." + file,
 * optionally ending in ".gz", are extracted to a per-platform folder under the game's storage path
 * and made loadable. Load extracts the file, which is rewritten only when its bytes differ. It
 * then calls Use, which loads the file with LoadLibraryW on Windows or adds Mono dllmap entries on
 * other hosts. Use records the name in Loaded, so a later Load of the same name, compared ignoring
 * case, returns true without doing any work. Loaded also serves as the lock for Load and Use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using ReLogic.OS;
using Terraria;
namespace IxbeLia.Core;
public static class NativeLibs
{
	private const string Prefix = "IxbeLia.Native.";

	private static readonly Dictionary<string, string> Loaded = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	private static string _folder;

	public static string Rid
	{
		get
		{
			// Linux and Mac give fixed identifiers; any other host is treated as Windows, and
			// 4-byte pointers select "win-x86".
			return HostOS.Kind switch
			{
				HostKind.Linux => "linux-x64", 
				HostKind.Mac => "osx", 
				_ => (IntPtr.Size != 4) ? "win-x64" : "win-x86", 
			};
		}
	}

	public static string Folder
	{
		get
		{
			// Computed once and cached; if the storage path lookup throws, the temp folder is
			// used, giving for example <temp>/IxbeLia/Libraries/linux-x64.
			if (_folder == null)
			{
				string path;
				try
				{
					path = StorageRoot();
				}
				catch
				{
					path = Path.GetTempPath();
				}
				_folder = Path.Combine(path, "IxbeLia", "Libraries", Rid);
			}
			return _folder;
		}
	}

	[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern IntPtr LoadLibraryW(string path);

	[DllImport("__Internal")]
	private static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string tdll, string tfunc);

	private static string StorageRoot()
	{
		return Platform.Get<IPathService>().GetStoragePath("Terraria");
	}

	/// <summary>
	/// Turns a base name into the platform's file name: "foo" becomes "libfoo.so" on Linux,
	/// "libfoo.dylib" on Mac and "foo.dll" on other hosts.
	/// </summary>
	public static string FileName(string name)
	{
		return HostOS.Kind switch
		{
			HostKind.Linux => "lib" + name + ".so", 
			HostKind.Mac => "lib" + name + ".dylib", 
			_ => name + ".dll", 
		};
	}

	public static bool Has(string file)
	{
		// Embedded resource names take the form "IxbeLia.Native." + Rid + "." + file, optionally
		// with ".gz" appended.
		return Find(Rid + "." + file) != null;
	}

	/// <summary>
	/// Returns null when no matching resource exists; otherwise returns the path of the file on
	/// disk.
	/// </summary>
	public static string Extract(string file)
	{
		string text = Find(Rid + "." + file);
		if (text == null)
		{
			return null;
		}
		byte[] bytes = Read(text);
		Directory.CreateDirectory(Folder);
		string path = Path.Combine(Folder, file);
		// A file that already exists with identical bytes is left untouched.
		if (!File.Exists(path) || !Same(path, bytes))
		{
			// The bytes are written to a unique temp name and then moved into place; if the delete
			// or move fails, the temp file is removed, and the error is rethrown only when no file
			// remains at the path.
			string temp = path + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp";
			File.WriteAllBytes(temp, bytes);
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				File.Move(temp, path);
			}
			catch
			{
				File.Delete(temp);
				if (!File.Exists(path))
				{
					throw;
				}
			}
		}
		return path;
	}

	/// <summary>
	/// The name is both the key in Loaded and the library name that gets mapped, and file defaults
	/// to FileName(name). This returns false when nothing is embedded, but it can still throw from
	/// Extract or Use.
	/// </summary>
	public static bool Load(string name, string file = null)
	{
		lock (Loaded)
		{
			if (Loaded.ContainsKey(name))
			{
				return true;
			}
			string text = Extract(file ?? FileName(name));
			if (text == null)
			{
				return false;
			}
			return Use(name, text);
		}
	}

	public static bool Use(string name, string path)
	{
		lock (Loaded)
		{
			if (HostOS.IsWindows)
			{
				// On Windows a failed load throws with the Win32 error code instead of returning
				// false.
				if (LoadLibraryW(path) == IntPtr.Zero)
				{
					throw new InvalidOperationException("Could not load " + Path.GetFileName(path) + " (error " + Marshal.GetLastWin32Error() + ")");
				}
			}
			else
			{
				Map(name, path);
			}
			Loaded[name] = path;
			return true;
		}
	}

	public static void Map(string name, string path)
	{
		// Registers the name itself, a "lib"-prefixed form when it lacks one, and the name without
		// its extension when that differs; for example, "foo.so" maps "foo.so", "libfoo.so" and
		// "foo".
		if (HostOS.IsMono)
		{
			mono_dllmap_insert(IntPtr.Zero, name, null, path, null);
			if (!name.StartsWith("lib", StringComparison.OrdinalIgnoreCase))
			{
				mono_dllmap_insert(IntPtr.Zero, "lib" + name, null, path, null);
			}
			string text = Path.GetFileNameWithoutExtension(name);
			if (text != name)
			{
				mono_dllmap_insert(IntPtr.Zero, text, null, path, null);
			}
		}
	}

	public static byte[] Read(string resource)
	{
		using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
		if (stream == null)
		{
			return null;
		}
		// Resources ending in ".gz" are decompressed through Inflate.Gunzip; others are copied as
		// they are, and a missing resource gives null.
		if (resource.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
		{
			return Inflate.Gunzip(stream);
		}
		using MemoryStream memoryStream = new MemoryStream();
		stream.CopyTo(memoryStream);
		return memoryStream.ToArray();
	}

	private static string Find(string name)
	{
		string prefix = Prefix + name;
		string[] manifestResourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
		foreach (string text in manifestResourceNames)
		{
			// Matches the exact name or the name plus ".gz", ignoring case, and returns the first
			// hit in manifest order.
			if (text.Equals(prefix, StringComparison.OrdinalIgnoreCase) || text.Equals(prefix + ".gz", StringComparison.OrdinalIgnoreCase))
			{
				return text;
			}
		}
		return null;
	}

	private static bool Same(string path, byte[] bytes)
	{
		FileInfo fileInfo = new FileInfo(path);
		// The length check runs first, so files of a different size are never read.
		if (fileInfo.Length != bytes.Length)
		{
			return false;
		}
		byte[] existing = File.ReadAllBytes(path);
		for (int i = 0; i < existing.Length; i++)
		{
			if (existing[i] != bytes[i])
			{
				return false;
			}
		}
		return true;
	}
}
