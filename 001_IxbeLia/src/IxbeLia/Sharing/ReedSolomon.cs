/*
 * Reed-Solomon coding over GF(256): Encode appends parity bytes to a block, and Decode finds and
 * repairs errors in place. The static constructor fills the Exp and Log tables before any call,
 * and every field operation and polynomial helper reads them. Polynomials are int arrays with the
 * highest-degree coefficient first, so Add right-aligns its operands. Decode runs four steps in
 * order: syndromes, Berlekamp-Massey locator, root search, then Forney magnitudes, and checks the
 * result again before writing back.
 */
using System;
using System.Collections.Generic;

namespace IxbeLia.Sharing
{
	/// <summary>
	/// Reed-Solomon error correction over GF(256). Encode appends parity
	/// bytes to a block; Decode repairs a block in place when the errors
	/// are few enough.
	/// </summary>
	public static class ReedSolomon
	{
		private static readonly int[] Exp = new int[512];
		private static readonly int[] Log = new int[256];
		private static readonly Dictionary<int, int[]> _generators = new Dictionary<int, int[]>();

		static ReedSolomon()
		{
			int x = 1;
			// Builds successive powers of 2. When a shift passes bit 8 it reduces by 0x11D, e.g.
			// Exp[7]=128 and Exp[8]=256^0x11D=29.
			for (int i = 0; i < 255; i++)
			{
				Exp[i] = x;
				Log[x] = i;
				x <<= 1;
				if ((x & 0x100) != 0) x ^= 0x11D;
			}
			// Repeating the cycle up to 511 lets Mul index Log[a]+Log[b] (at most 508) without a
			// modulo.
			for (int i = 255; i < 512; i++) Exp[i] = Exp[i - 255];
		}

		private static int Mul(int a, int b)
		{
			if (a == 0 || b == 0) return 0;
			return Exp[Log[a] + Log[b]];
		}

		private static int Div(int a, int b)
		{
			if (a == 0) return 0;
			return Exp[(Log[a] + 255 - Log[b]) % 255];
		}

		private static int Pow(int x, int power)
		{
			// The +255 keeps negative powers in range, because C# % keeps the sign. Example:
			// Pow(2,-252) gives -252, then 3, so Exp[3]=8.
			return Exp[(Log[x] * power % 255 + 255) % 255];
		}

		private static int Inverse(int x)
		{
			return Exp[255 - Log[x]];
		}

		private static int[] Scale(int[] p, int x)
		{
			int[] r = new int[p.Length];
			for (int i = 0; i < p.Length; i++) r[i] = Mul(p[i], x);
			return r;
		}

		private static int[] Add(int[] p, int[] q)
		{
			int[] r = new int[Math.Max(p.Length, q.Length)];
			for (int i = 0; i < p.Length; i++) r[i + r.Length - p.Length] = p[i];
			for (int i = 0; i < q.Length; i++) r[i + r.Length - q.Length] ^= q[i];
			return r;
		}

		private static int[] Multiply(int[] p, int[] q)
		{
			int[] r = new int[p.Length + q.Length - 1];
			for (int j = 0; j < q.Length; j++)
			{
				for (int i = 0; i < p.Length; i++)
				{
					r[i + j] ^= Mul(p[i], q[j]);
				}
			}
			return r;
		}

		private static int Eval(int[] p, int x)
		{
			int y = p[0];
			// Horner's rule, with p[0] as the highest-degree coefficient.
			for (int i = 1; i < p.Length; i++) y = Mul(y, x) ^ p[i];
			return y;
		}

		private static int[] Reverse(int[] p)
		{
			int[] r = (int[])p.Clone();
			Array.Reverse(r);
			return r;
		}

		private static int[] Generator(int nsym)
		{
			// The cache is static and shared by all callers, so lookups and inserts happen under
			// the lock.
			lock (_generators)
			{
				int[] g;
				if (!_generators.TryGetValue(nsym, out g))
				{
					g = new int[] { 1 };
					// Builds the product of (x + 2^i) for i below nsym. The result has nsym+1
					// coefficients and a leading 1.
					for (int i = 0; i < nsym; i++) g = Multiply(g, new int[] { 1, Pow(2, i) });
					_generators[nsym] = g;
				}
				return g;
			}
		}

		/// <summary>Appends nsym parity bytes to the data.</summary>
		public static byte[] Encode(byte[] data, int nsym)
		{
			// A codeword must fit in the field's 255 nonzero elements. For example, 10 data bytes
			// with nsym 4 gives 14 bytes.
			if (data.Length + nsym > 255) throw new ArgumentException("block too long");
			int[] gen = Generator(nsym);
			int[] buf = new int[data.Length + nsym];
			for (int i = 0; i < data.Length; i++) buf[i] = data[i];
			// Synthetic division by the generator. gen[0] is 1, so j starts at 1, and the
			// remainder is left in the last nsym slots.
			for (int i = 0; i < data.Length; i++)
			{
				int coef = buf[i];
				if (coef != 0)
					for (int j = 1; j < gen.Length; j++) buf[i + j] ^= Mul(gen[j], coef);
			}

			byte[] word = new byte[data.Length + nsym];
			Array.Copy(data, word, data.Length);
			for (int i = data.Length; i < word.Length; i++) word[i] = (byte)buf[i];
			return word;
		}

		/// <summary>Repairs the block in place; false if the errors are too many.</summary>
		public static bool Decode(byte[] block, int nsym)
		{
			try
			{
				int[] msg = new int[block.Length];
				for (int i = 0; i < block.Length; i++) msg[i] = block[i];

				int[] synd = Syndromes(msg, nsym);
				bool clean = true;
				foreach (int s in synd) clean &= s == 0;
				// All syndromes zero means there are no detectable errors, so the block is left
				// untouched.
				if (clean) return true;

				int[] errLoc = ErrorLocator(synd, nsym);
				if (errLoc == null) return false;
				List<int> errPos = FindErrors(Reverse(errLoc), msg.Length);
				if (errPos == null) return false;
				msg = Correct(msg, synd, errPos);
				if (msg == null) return false;

				// The syndromes are checked again after repair. The block is written back only
				// after this check, so a failed decode leaves the caller's bytes unchanged.
				foreach (int s in Syndromes(msg, nsym))
					if (s != 0) return false;

				for (int i = 0; i < block.Length; i++) block[i] = (byte)msg[i];
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static int[] Syndromes(int[] msg, int nsym)
		{
			// Index 0 stays zero as padding. This is why syndShift in ErrorLocator comes out as 1.
			int[] synd = new int[nsym + 1];
			for (int i = 0; i < nsym; i++) synd[i + 1] = Eval(msg, Pow(2, i));
			return synd;
		}

		private static int[] ErrorLocator(int[] synd, int nsym)
		{
			int[] errLoc = new int[] { 1 };
			int[] oldLoc = new int[] { 1 };
			int syndShift = synd.Length - nsym;
			for (int i = 0; i < nsym; i++)
			{
				int k = i + syndShift;
				int delta = synd[k];
				for (int j = 1; j < errLoc.Length; j++)
					delta ^= Mul(errLoc[errLoc.Length - 1 - j], synd[k - j]);
				int[] nextOld = new int[oldLoc.Length + 1];
				Array.Copy(oldLoc, nextOld, oldLoc.Length);
				oldLoc = nextOld;
				if (delta != 0)
				{
					if (oldLoc.Length > errLoc.Length)
					{
						int[] tmp = Scale(oldLoc, delta);
						oldLoc = Scale(errLoc, Inverse(delta));
						errLoc = tmp;
					}
					errLoc = Add(errLoc, Scale(oldLoc, delta));
				}
			}
			int start = 0;
			while (start < errLoc.Length && errLoc[start] == 0) start++;
			int[] trimmed = new int[errLoc.Length - start];
			Array.Copy(errLoc, start, trimmed, 0, trimmed.Length);
			// A locator of degree e needs 2e syndromes. With nsym 4, at most 2 errors are
			// accepted.
			if ((trimmed.Length - 1) * 2 <= nsym) return trimmed;
			return null;
		}

		private static List<int> FindErrors(int[] errLoc, int length)
		{
			int errs = errLoc.Length - 1;
			List<int> pos = new List<int>();
			for (int i = 0; i < length; i++)
			{
				// Tests each 2^i as a root. Root i maps to byte position length-1-i.
				if (Eval(errLoc, Pow(2, i)) == 0) pos.Add(length - 1 - i);
			}
			// A root count that differs from the locator's degree means the errors cannot be
			// placed.
			if (pos.Count != errs) return null;
			return pos;
		}

		private static int[] Correct(int[] msg, int[] synd, List<int> errPos)
		{
			List<int> coefPos = new List<int>();
			foreach (int p in errPos) coefPos.Add(msg.Length - 1 - p);

			int[] errLoc = new int[] { 1 };
			foreach (int p in coefPos)
				errLoc = Multiply(errLoc, Add(new int[] { 1 }, new int[] { Pow(2, p), 0 }));

			int[] full = Multiply(Reverse(synd), errLoc);
			int[] errEval = new int[Math.Min(errLoc.Length - 1 + 1, full.Length)];
			Array.Copy(full, full.Length - errEval.Length, errEval, 0, errEval.Length);
			int[] errEvalRev = Reverse(errEval);

			List<long> X = new List<long>();
			foreach (int p in coefPos) X.Add(Pow(2, -(255 - p)));

			int[] errMag = new int[msg.Length];
			for (int i = 0; i < X.Count; i++)
			{
				int inv = Inverse((int)X[i]);
				int locatorDeriv = 1;
				for (int j = 0; j < X.Count; j++)
				{
					if (j != i) locatorDeriv = Mul(locatorDeriv, 1 ^ Mul(inv, (int)X[j]));
				}
				// A zero derivative would make the division undefined, so the repair is abandoned.
				if (locatorDeriv == 0) return null;
				int numerator = Mul((int)X[i], Eval(Reverse(errEvalRev), inv));
				errMag[errPos[i]] = Div(numerator, locatorDeriv);
			}

			int[] corrected = new int[msg.Length];
			// XOR with the magnitudes changes only the located positions, because errMag is zero
			// elsewhere.
			for (int i = 0; i < msg.Length; i++) corrected[i] = msg[i] ^ errMag[i];
			return corrected;
		}
	}
}
