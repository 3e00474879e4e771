/*
 * Rewrites a managed assembly image so that its references to Microsoft.Xna.Framework assemblies
 * get a zeroed public key blob index and a cleared lowest flag bit. PatchCore walks the PE headers
 * to the CLI metadata and finds the tables and strings streams. It then sizes every table from the
 * row counts to reach table 35 and edits matching rows in a copy. Rva2File, Width and FlagIx read
 * the shared PeState, so its section and row fields must be filled before they are called.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IxbeLia.Core;

public static class XnaRetarget
{
	public static bool IsXnaName(string name)
	{
		return name != null && name.StartsWith("Microsoft.Xna.Framework", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Returns the input array itself when PatchCore gives null or when parsing throws, such as on
	/// an out-of-range index or an unmapped RVA.
	/// </summary>
	public static byte[] Patch(byte[] image)
	{
		try
		{
			return PatchCore(image) ?? image;
		}
		catch
		{
			return image;
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct PeState
	{
		public byte[] pe;

		public int sections;

		public int sectionTable;

		public int[] rows;
	}

	/// <summary>
	/// Returns null on a wrong signature, no CLI header, a missing stream, an empty table 35 or no
	/// matching name, and otherwise returns a patched copy.
	/// </summary>
	private static byte[] PatchCore(byte[] pe)
	{
		XnaRetarget.PeState state = default(XnaRetarget.PeState);
		state.pe = pe;
		// The dword at offset 60 gives the PE header's file offset, which must begin with the
		// expected signature.
		int peHeader = BitConverter.ToInt32(state.pe, 60);
		if (BitConverter.ToUInt32(state.pe, peHeader) != 17744)
		{
			return null;
		}
		int fileHeader = peHeader + 4;
		state.sections = BitConverter.ToUInt16(state.pe, fileHeader + 2);
		int optionalHeaderSize = BitConverter.ToUInt16(state.pe, fileHeader + 16);
		int optionalHeader = fileHeader + 20;
		// The optional header magic decides whether the data directories start 112 or 96 bytes in.
		int directories = optionalHeader + ((BitConverter.ToUInt16(state.pe, optionalHeader) == 523) ? 112 : 96);
		// A zero CLI header RVA means the image has no managed metadata to patch.
		int cliHeaderRva = BitConverter.ToInt32(state.pe, directories + 112);
		if (cliHeaderRva == 0)
		{
			return null;
		}
		state.sectionTable = optionalHeader + optionalHeaderSize;
		int cliHeader = Rva2File(cliHeaderRva, ref state);
		int metadataRoot = Rva2File(BitConverter.ToInt32(state.pe, cliHeader + 8), ref state);
		int versionLength = BitConverter.ToInt32(state.pe, metadataRoot + 12);
		// Skips the 16-byte root prefix, the version string and 2 flag bytes to reach the stream
		// count.
		int at = metadataRoot + 16 + versionLength + 2;
		int streamCount = BitConverter.ToUInt16(state.pe, at);
		at += 2;
		int tablesStream = -1;
		int stringsHeap = -1;
		for (int i = 0; i < streamCount; i++)
		{
			int streamOffset = BitConverter.ToInt32(state.pe, at);
			at += 8;
			int nameStart = at;
			while (state.pe[at] != 0)
			{
				at++;
			}
			string streamName = Encoding.ASCII.GetString(state.pe, nameStart, at - nameStart);
			// Names are null-terminated and padded to 4 bytes: "#Strings" has length 8, so
			// (8+4)&-4 = 12; "#~" has length 2, giving 4.
			at = nameStart + (at - nameStart + 4 & -4);
			if (streamName == "#~" || streamName == "#-")
			{
				tablesStream = metadataRoot + streamOffset;
			}
			else if (streamName == "#Strings")
			{
				stringsHeap = metadataRoot + streamOffset;
			}
		}
		if (tablesStream < 0 || stringsHeap < 0)
		{
			return null;
		}
		// Bits 1, 2 and 4 widen string, GUID and blob indexes from 2 to 4 bytes.
		int heapSizes = state.pe[tablesStream + 6];
		ulong validTables = BitConverter.ToUInt64(state.pe, tablesStream + 8);
		state.rows = new int[64];
		int tableData = tablesStream + 24;
		for (int j = 0; j < 64; j++)
		{
			// Only tables set in the mask have a 4-byte row count, in ascending order, so absent
			// tables keep zero rows.
			if ((validTables & (ulong)(1L << j)) != 0L)
			{
				state.rows[j] = BitConverter.ToInt32(state.pe, tableData);
				tableData += 4;
			}
		}
		if ((heapSizes & 0x40) != 0)
		{
			tableData += 4;
		}
		if (state.rows[35] == 0)
		{
			return null;
		}
		int stringWidth = ((heapSizes & 1) != 0) ? 4 : 2;
		int guidWidth = ((heapSizes & 2) != 0) ? 4 : 2;
		int blobWidth = ((heapSizes & 4) != 0) ? 4 : 2;
		// Each call passes the tag bit count and the tables the tag can name, with -1 for tags
		// that name none.
		int typeDefOrRef = FlagIx(2, new int[3] { 2, 1, 27 }, ref state);
		int hasConstant = FlagIx(2, new int[3] { 4, 8, 23 }, ref state);
		int hasCustomAttribute = FlagIx(5, new int[22]
		{
			6, 4, 1, 2, 8, 9, 10, 0, 14, 23,
			20, 17, 26, 27, 32, 35, 38, 39, 40, 42,
			44, 43
		}, ref state);
		int hasFieldMarshal = FlagIx(1, new int[2] { 4, 8 }, ref state);
		int hasDeclSecurity = FlagIx(2, new int[3] { 2, 6, 32 }, ref state);
		int memberRefParent = FlagIx(3, new int[5] { 2, 1, 26, 6, 27 }, ref state);
		int hasSemantics = FlagIx(1, new int[2] { 20, 23 }, ref state);
		int methodDefOrRef = FlagIx(1, new int[2] { 6, 10 }, ref state);
		int memberForwarded = FlagIx(1, new int[2] { 4, 6 }, ref state);
		int customAttributeType = FlagIx(3, new int[5] { -1, -1, 6, 10, -1 }, ref state);
		int resolutionScope = FlagIx(2, new int[4] { 0, 26, 35, 1 }, ref state);
		// Byte size of one row of each table 0 to 34, in order, built from heap, coded and simple
		// index widths.
		int[] rowSizes = new int[35]
		{
			2 + stringWidth + guidWidth * 3,
			resolutionScope + stringWidth * 2,
			4 + stringWidth * 2 + typeDefOrRef + Width(4, ref state) + Width(6, ref state),
			Width(4, ref state),
			2 + stringWidth + blobWidth,
			Width(6, ref state),
			8 + stringWidth + blobWidth + Width(8, ref state),
			Width(8, ref state),
			4 + stringWidth,
			Width(2, ref state) + typeDefOrRef,
			memberRefParent + stringWidth + blobWidth,
			2 + hasConstant + blobWidth,
			hasCustomAttribute + customAttributeType + blobWidth,
			hasFieldMarshal + blobWidth,
			2 + hasDeclSecurity + blobWidth,
			6 + Width(2, ref state),
			4 + Width(4, ref state),
			blobWidth,
			Width(2, ref state) + Width(20, ref state),
			Width(20, ref state),
			2 + stringWidth + typeDefOrRef,
			Width(2, ref state) + Width(23, ref state),
			Width(23, ref state),
			2 + stringWidth + blobWidth,
			2 + Width(6, ref state) + hasSemantics,
			Width(2, ref state) + methodDefOrRef * 2,
			stringWidth,
			blobWidth,
			2 + memberForwarded + stringWidth + Width(26, ref state),
			4 + Width(4, ref state),
			8, 4,
			16 + blobWidth + stringWidth * 2, 4, 12
		};
		// Tables lie back to back in index order, so this sum lands on table 35's first row.
		for (int k = 0; k < 35; k++)
		{
			tableData += state.rows[k] * rowSizes[k];
		}
		// Each table 35 row holds 12 fixed bytes, two indexes of width blobWidth and two of stringWidth.
		int assemblyRefSize = 12 + blobWidth * 2 + stringWidth * 2;
		byte[] result = null;
		for (int l = 0; l < state.rows[35]; l++)
		{
			// The flags dword sits at row+8, the key blob index at row+12 and the name string
			// index right after it.
			int row = tableData + l * assemblyRefSize;
			int keyIndex = row + 12;
			int nameIndex = keyIndex + blobWidth;
			int nameOffset = ((stringWidth == 2) ? BitConverter.ToUInt16(state.pe, nameIndex) : BitConverter.ToInt32(state.pe, nameIndex));
			int nameEnd = stringsHeap + nameOffset;
			while (state.pe[nameEnd] != 0)
			{
				nameEnd++;
			}
			if (IsXnaName(Encoding.UTF8.GetString(state.pe, stringsHeap + nameOffset, nameEnd - stringsHeap - nameOffset)))
			{
				if (result == null)
				{
					// Cloning on the first match leaves the caller's array untouched.
					result = (byte[])pe.Clone();
				}
				for (int m = 0; m < blobWidth; m++)
				{
					result[keyIndex + m] = 0;
				}
				BitConverter.GetBytes(BitConverter.ToInt32(result, row + 8) & -2).CopyTo(result, row + 8);
			}
		}
		return result;
	}

	/// <summary>
	/// Section headers are 40 bytes each, and an RVA in no section throws FormatException, which
	/// Patch catches.
	/// </summary>
	private static int Rva2File(int rva, ref XnaRetarget.PeState state)
	{
		for (int i = 0; i < state.sections; i++)
		{
			int section = state.sectionTable + i * 40;
			int virtualAddress = BitConverter.ToInt32(state.pe, section + 12);
			// The larger of the two size fields is used so either extent counts.
			int size = Math.Max(BitConverter.ToInt32(state.pe, section + 8), BitConverter.ToInt32(state.pe, section + 16));
			if (rva >= virtualAddress && rva < virtualAddress + size)
			{
				return rva - virtualAddress + BitConverter.ToInt32(state.pe, section + 20);
			}
		}
		throw new FormatException();
	}

	/// <summary>
	/// A simple index is 4 bytes once table t has 65536 or more rows.
	/// </summary>
	private static int Width(int t, ref XnaRetarget.PeState state)
	{
		if (state.rows[t] >= 65536)
		{
			return 4;
		}
		return 2;
	}

	private static int FlagIx(int bits, int[] tables, ref XnaRetarget.PeState state)
	{
		int most = 0;
		foreach (int table in tables)
		{
			if (table >= 0)
			{
				most = Math.Max(most, state.rows[table]);
			}
		}
		// This reads 1 << (16 - bits): with 2 tag bits the limit is 16384, so a largest table of
		// 20000 rows gives 4 bytes.
		if (most >= 1 << 16 - bits)
		{
			return 4;
		}
		return 2;
	}
}
