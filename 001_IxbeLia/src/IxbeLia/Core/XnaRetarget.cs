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
	/// Never throws: any failure, including a malformed image, returns the input array unchanged.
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
	/// Returns null when there is nothing to patch.
	/// </summary>
	private static byte[] PatchCore(byte[] pe)
	{
		XnaRetarget.PeState initial = default(XnaRetarget.PeState);
		initial.pe = pe;
		XnaRetarget.PeState state = initial;
		int num = BitConverter.ToInt32(state.pe, 60);
		if (BitConverter.ToUInt32(state.pe, num) != 17744)
		{
			return null;
		}
		int num2 = num + 4;
		state.sections = BitConverter.ToUInt16(state.pe, num2 + 2);
		int num3 = BitConverter.ToUInt16(state.pe, num2 + 16);
		int num4 = num2 + 20;
		// Directories start 112 bytes in when the magic is 523, else 96.
		int num5 = num4 + ((BitConverter.ToUInt16(state.pe, num4) == 523) ? 112 : 96);
		int num6 = BitConverter.ToInt32(state.pe, num5 + 112);
		if (num6 == 0)
		{
			return null;
		}
		state.sectionTable = num4 + num3;
		int num7 = Rva2File(num6, ref state);
		int num8 = Rva2File(BitConverter.ToInt32(state.pe, num7 + 8), ref state);
		int num9 = BitConverter.ToInt32(state.pe, num8 + 12);
		// Skip the 16-byte root header, the version string and 2 flag bytes.
		int num10 = num8 + 16 + num9 + 2;
		int num11 = BitConverter.ToUInt16(state.pe, num10);
		num10 += 2;
		int num12 = -1;
		int num13 = -1;
		for (int i = 0; i < num11; i++)
		{
			int num14 = BitConverter.ToInt32(state.pe, num10);
			num10 += 8;
			int num15 = num10;
			while (state.pe[num10] != 0)
			{
				num10++;
			}
			string text = Encoding.ASCII.GetString(state.pe, num15, num10 - num15);
			// Names are null-terminated and padded to 4 bytes: "#~" occupies 4, "#Strings" 12.
			num10 = num15 + (num10 - num15 + 4 & -4);
			if (text == "#~" || text == "#-")
			{
				num12 = num8 + num14;
			}
			else if (text == "#Strings")
			{
				num13 = num8 + num14;
			}
		}
		if (num12 < 0 || num13 < 0)
		{
			return null;
		}
		int num16 = state.pe[num12 + 6];
		ulong num17 = BitConverter.ToUInt64(state.pe, num12 + 8);
		state.rows = new int[64];
		int num18 = num12 + 24;
		for (int j = 0; j < 64; j++)
		{
			if ((num17 & (ulong)(1L << j)) != 0L)
			{
				state.rows[j] = BitConverter.ToInt32(state.pe, num18);
				num18 += 4;
			}
		}
		// When bit 0x40 is set, 4 extra bytes follow the row counts and are skipped.
		if ((num16 & 0x40) != 0)
		{
			num18 += 4;
		}
		if (state.rows[35] == 0)
		{
			return null;
		}
		// Heap index width is 4 when its heap-size bit is set.
		int num19 = ((num16 & 1) != 0) ? 4 : 2;
		int num20 = ((num16 & 2) != 0) ? 4 : 2;
		int num21 = ((num16 & 4) != 0) ? 4 : 2;
		int num22 = FlagIx(2, new int[3] { 2, 1, 27 }, ref state);
		int num23 = FlagIx(2, new int[3] { 4, 8, 23 }, ref state);
		int num24 = FlagIx(5, new int[22]
		{
			6, 4, 1, 2, 8, 9, 10, 0, 14, 23,
			20, 17, 26, 27, 32, 35, 38, 39, 40, 42,
			44, 43
		}, ref state);
		int num25 = FlagIx(1, new int[2] { 4, 8 }, ref state);
		int num26 = FlagIx(2, new int[3] { 2, 6, 32 }, ref state);
		int num27 = FlagIx(3, new int[5] { 2, 1, 26, 6, 27 }, ref state);
		int num28 = FlagIx(1, new int[2] { 20, 23 }, ref state);
		int num29 = FlagIx(1, new int[2] { 6, 10 }, ref state);
		int num30 = FlagIx(1, new int[2] { 4, 6 }, ref state);
		int num31 = FlagIx(3, new int[5] { -1, -1, 6, 10, -1 }, ref state);
		int num32 = FlagIx(2, new int[4] { 0, 26, 35, 1 }, ref state);
		// Row sizes of tables 0 to 34 in table order; summing rows times size lands on table 35.
		int[] array = new int[35]
		{
			2 + num19 + num20 * 3,
			num32 + num19 * 2,
			4 + num19 * 2 + num22 + Width(4, ref state) + Width(6, ref state),
			Width(4, ref state),
			2 + num19 + num21,
			Width(6, ref state),
			8 + num19 + num21 + Width(8, ref state),
			Width(8, ref state),
			4 + num19,
			Width(2, ref state) + num22,
			num27 + num19 + num21,
			2 + num23 + num21,
			num24 + num31 + num21,
			num25 + num21,
			2 + num26 + num21,
			6 + Width(2, ref state),
			4 + Width(4, ref state),
			num21,
			Width(2, ref state) + Width(20, ref state),
			Width(20, ref state),
			2 + num19 + num22,
			Width(2, ref state) + Width(23, ref state),
			Width(23, ref state),
			2 + num19 + num21,
			2 + Width(6, ref state) + num28,
			Width(2, ref state) + num29 * 2,
			num19,
			num21,
			2 + num30 + num19 + Width(26, ref state),
			4 + Width(4, ref state),
			8, 4,
			16 + num21 + num19 * 2, 4, 12
		};
		for (int k = 0; k < 35; k++)
		{
			num18 += state.rows[k] * array[k];
		}
		// Each table 35 row holds 12 fixed bytes, two indexes of width num21 and two of num19.
		int num33 = 12 + num21 * 2 + num19 * 2;
		byte[] result = null;
		for (int l = 0; l < state.rows[35]; l++)
		{
			int num34 = num18 + l * num33;
			int num35 = num34 + 12;
			int num36 = num35 + num21;
			int num37 = ((num19 == 2) ? BitConverter.ToUInt16(state.pe, num36) : BitConverter.ToInt32(state.pe, num36));
			int num38 = num13 + num37;
			while (state.pe[num38] != 0)
			{
				num38++;
			}
			// Matching names get their key index zeroed and low flag bit cleared.
			if (IsXnaName(Encoding.UTF8.GetString(state.pe, num13 + num37, num38 - num13 - num37)))
			{
				if (result == null)
				{
					// Copied on the first match only, so the input array is never modified.
					result = (byte[])pe.Clone();
				}
				for (int m = 0; m < num21; m++)
				{
					result[num35 + m] = 0;
				}
				BitConverter.GetBytes(BitConverter.ToInt32(result, num34 + 8) & -2).CopyTo(result, num34 + 8);
			}
		}
		return result;
	}

	private static int Rva2File(int rva, ref XnaRetarget.PeState state)
	{
		for (int i = 0; i < state.sections; i++)
		{
			int num = state.sectionTable + i * 40;
			int num2 = BitConverter.ToInt32(state.pe, num + 12);
			int num3 = Math.Max(BitConverter.ToInt32(state.pe, num + 8), BitConverter.ToInt32(state.pe, num + 16));
			if (rva >= num2 && rva < num2 + num3)
			{
				return rva - num2 + BitConverter.ToInt32(state.pe, num + 20);
			}
		}
		// No section contains the address; Patch turns this into returning the original image.
		throw new FormatException();
	}

	private static int Width(int t, ref XnaRetarget.PeState state)
	{
		if (state.rows[t] >= 65536)
		{
			return 4;
		}
		return 2;
	}

	/// <summary>
	/// Coded index width is 4 bytes when the largest listed table reaches 2^(16-bits) rows; -1
	/// entries are skipped.
	/// </summary>
	private static int FlagIx(int bits, int[] list, ref XnaRetarget.PeState state)
	{
		int num = 0;
		foreach (int num2 in list)
		{
			if (num2 >= 0)
			{
				num = Math.Max(num, state.rows[num2]);
			}
		}
		if (num >= 1 << 16 - bits)
		{
			return 4;
		}
		return 2;
	}
}
