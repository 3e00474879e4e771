using System;
using System.Security.Cryptography;
using IxbeLia.Core;

namespace IxbeLia.Sharing
{
	/// <summary>
	/// Data hidden in a picture: the two low bits of each pixel's red, green and blue carry it (six bits a
	/// pixel), so the cover still looks like itself. The bytes are a header (mark, kind, length, hash) and the
	/// data, cut into Reed-Solomon blocks of 223 bytes with 32 parity bytes each, so a few changed pixels are
	/// repaired. The picture goes out as a PNG, which keeps every bit.
	/// </summary>
	public static class PixelVault
	{
		private const int Data = 223, Parity = 32, Block = Data + Parity;
		private const int HeaderSize = 13;
		private static readonly byte[] Mark = { (byte)'I', (byte)'X', (byte)'P', (byte)'V' };

		/// <summary>How many bytes a picture of this size can hide.</summary>
		public static int Capacity(int width, int height)
		{
			if (width <= 0 || height <= 0) return 0;
			long blocks = (long)width * height * 6 / 8 / Block;
			return (int)Math.Max(0, Math.Min(int.MaxValue, blocks * Data - HeaderSize));
		}

		/// <summary>The cover as a PNG with the data of the given kind hidden in it; null when it doesn't fit.</summary>
		public static byte[] Hide(Pixels cover, byte kind, byte[] data)
		{
			if (cover == null || data == null || data.Length > Capacity(cover.Width, cover.Height)) return null;
			byte[] plain = new byte[HeaderSize + data.Length];
			Array.Copy(Mark, plain, 4);
			plain[4] = kind;
			BitConverter.GetBytes(data.Length).CopyTo(plain, 5);
			Hash(data).CopyTo(plain, 9);
			Array.Copy(data, 0, plain, HeaderSize, data.Length);

			int blocks = (plain.Length + Data - 1) / Data;
			byte[] coded = new byte[blocks * Block];
			for (int b = 0; b < blocks; b++)
			{
				byte[] chunk = new byte[Data];
				Array.Copy(plain, b * Data, chunk, 0, Math.Min(Data, plain.Length - b * Data));
				ReedSolomon.Encode(chunk, Parity).CopyTo(coded, b * Block);
			}

			Pixels picture = cover.Clone();
			byte[] px = picture.Data;
			long bit = 0, bits = (long)coded.Length * 8;
			for (int p = 0; p < picture.Width * picture.Height; p++)
			{
				int o = p * 4;
				px[o + 3] = 255;
				for (int c = 0; c < 3; c++)
				{
					int two = 0;
					for (int k = 0; k < 2; k++, bit++)
						two = two << 1 | (bit < bits ? coded[bit >> 3] >> (7 - (int)(bit & 7)) & 1 : 0);
					px[o + c] = (byte)(px[o + c] & ~3 | two);
				}
			}
			return picture.ToPng();
		}

		/// <summary>The data hidden in a picture, and its kind; null when there is none or it can't be repaired.</summary>
		public static byte[] Extract(byte[] png, out byte kind)
		{
			kind = 0;
			Pixels picture = Pixels.TryDecode(png);
			if (picture == null) return null;
			byte[] px = picture.Data;
			int pixels = picture.Width * picture.Height;
			byte[] raw = new byte[(long)pixels * 6 / 8];
			long bit = 0;
			for (int p = 0; p < pixels && bit < (long)raw.Length * 8; p++)
				for (int c = 0; c < 3; c++)
					for (int k = 1; k >= 0; k--, bit++)
						if (bit < (long)raw.Length * 8 && (px[p * 4 + c] >> k & 1) != 0)
							raw[bit >> 3] |= (byte)(1 << (7 - (int)(bit & 7)));

			byte[] first = Repaired(raw, 0);
			if (first == null || first[0] != Mark[0] || first[1] != Mark[1] || first[2] != Mark[2] || first[3] != Mark[3]) return null;
			int length = BitConverter.ToInt32(first, 5);
			if (length < 0 || length > Capacity(picture.Width, picture.Height)) return null;
			byte[] plain = new byte[HeaderSize + length];
			for (int b = 0; b * Data < plain.Length; b++)
			{
				byte[] chunk = b == 0 ? first : Repaired(raw, b);
				if (chunk == null) return null;
				Array.Copy(chunk, 0, plain, b * Data, Math.Min(Data, plain.Length - b * Data));
			}
			byte[] data = new byte[length];
			Array.Copy(plain, HeaderSize, data, 0, length);
			byte[] hash = Hash(data);
			for (int i = 0; i < 4; i++)
				if (plain[9 + i] != hash[i]) return null;
			kind = plain[4];
			return data;
		}

		/// <summary>Block <paramref name="index"/>'s data bytes, repaired; null when it is too damaged.</summary>
		private static byte[] Repaired(byte[] raw, int index)
		{
			if ((index + 1) * Block > raw.Length) return null;
			byte[] block = new byte[Block];
			Array.Copy(raw, index * Block, block, 0, Block);
			if (!ReedSolomon.Decode(block, Parity)) return null;
			byte[] data = new byte[Data];
			Array.Copy(block, data, Data);
			return data;
		}

		private static byte[] Hash(byte[] data)
		{
			using (SHA256 sha = SHA256.Create())
				return sha.ComputeHash(data);
		}
	}
}
