// Stand-in for the game's binding of the native file dialog library (nfd): the same calls, through
// P/Invoke. Where the library is missing, each call throws DllNotFoundException.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public static class nativefiledialog
{
	private const string nativeLibName = "nfd";

	public enum nfdresult_t
	{
		NFD_ERROR,
		NFD_OKAY,
		NFD_CANCEL
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct nfdpathset_t
	{
		public IntPtr buf;
		public IntPtr indices;
		public IntPtr count;
	}

	[DllImport(nativeLibName, EntryPoint = "NFD_OpenDialog", CallingConvention = CallingConvention.Cdecl)]
	private static extern nfdresult_t INTERNAL_NFD_OpenDialog(byte[] filterList, byte[] defaultPath, out IntPtr outPath);

	[DllImport(nativeLibName, EntryPoint = "NFD_OpenDialogMultiple", CallingConvention = CallingConvention.Cdecl)]
	private static extern nfdresult_t INTERNAL_NFD_OpenDialogMultiple(byte[] filterList, byte[] defaultPath, out nfdpathset_t outPaths);

	[DllImport(nativeLibName, EntryPoint = "NFD_SaveDialog", CallingConvention = CallingConvention.Cdecl)]
	private static extern nfdresult_t INTERNAL_NFD_SaveDialog(byte[] filterList, byte[] defaultPath, out IntPtr outPath);

	[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
	public static extern IntPtr NFD_PathSet_GetCount(ref nfdpathset_t pathSet);

	[DllImport(nativeLibName, EntryPoint = "NFD_PathSet_GetPath", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr INTERNAL_NFD_PathSet_GetPath(ref nfdpathset_t pathSet, IntPtr index);

	[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
	public static extern void NFD_PathSet_Free(ref nfdpathset_t pathSet);

	public static nfdresult_t NFD_OpenDialog(string filterList, string defaultPath, out string outPath)
	{
		nfdresult_t result = INTERNAL_NFD_OpenDialog(Utf8(filterList), Utf8(defaultPath), out IntPtr path);
		outPath = FromUtf8(path);
		return result;
	}

	public static nfdresult_t NFD_OpenDialogMultiple(string filterList, string defaultPath, out nfdpathset_t outPaths)
		=> INTERNAL_NFD_OpenDialogMultiple(Utf8(filterList), Utf8(defaultPath), out outPaths);

	public static nfdresult_t NFD_SaveDialog(string filterList, string defaultPath, out string outPath)
	{
		nfdresult_t result = INTERNAL_NFD_SaveDialog(Utf8(filterList), Utf8(defaultPath), out IntPtr path);
		outPath = FromUtf8(path);
		return result;
	}

	public static string NFD_PathSet_GetPath(ref nfdpathset_t pathSet, IntPtr index) => FromUtf8(INTERNAL_NFD_PathSet_GetPath(ref pathSet, index));

	private static byte[] Utf8(string text) => text == null ? null : Encoding.UTF8.GetBytes(text + "\0");

	private static string FromUtf8(IntPtr text)
	{
		if (text == IntPtr.Zero)
			return null;
		List<byte> bytes = new List<byte>();
		for (int i = 0; ; i++)
		{
			byte b = Marshal.ReadByte(text, i);
			if (b == 0)
				break;
			bytes.Add(b);
		}
		return Encoding.UTF8.GetString(bytes.ToArray());
	}
}
