// Stand-in for FNA's Microsoft.Xna.Framework.Matrix: real arithmetic (row vectors, as XNA).
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Matrix : IEquatable<Matrix>
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		public static Matrix Identity => new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

		public Vector3 Translation { get => new Vector3(M41, M42, M43); set { M41 = value.X; M42 = value.Y; M43 = value.Z; } }

		public static Matrix CreateTranslation(float x, float y, float z) { Matrix m = Identity; m.M41 = x; m.M42 = y; m.M43 = z; return m; }
		public static Matrix CreateTranslation(Vector3 v) => CreateTranslation(v.X, v.Y, v.Z);
		public static Matrix CreateScale(float x, float y, float z) { Matrix m = Identity; m.M11 = x; m.M22 = y; m.M33 = z; return m; }
		public static Matrix CreateScale(float scale) => CreateScale(scale, scale, scale);
		public static Matrix CreateScale(Vector3 v) => CreateScale(v.X, v.Y, v.Z);
		public static Matrix CreateRotationZ(float radians)
		{
			Matrix m = Identity;
			float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
			m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c;
			return m;
		}
		public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			Matrix m = Identity;
			m.M11 = 2f / (right - left);
			m.M22 = 2f / (top - bottom);
			m.M33 = 1f / (zNear - zFar);
			m.M41 = (left + right) / (left - right);
			m.M42 = (top + bottom) / (bottom - top);
			m.M43 = zNear / (zNear - zFar);
			return m;
		}

		private float this[int i]
		{
			get
			{
				switch (i)
				{
				case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
				case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
				case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
				case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
				}
			}
		}

		private static Matrix FromArray(float[] a) => new Matrix(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11], a[12], a[13], a[14], a[15]);

		public static Matrix Multiply(Matrix a, Matrix b)
		{
			float[] r = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					float s = 0f;
					for (int k = 0; k < 4; k++)
						s += a[i * 4 + k] * b[k * 4 + j];
					r[i * 4 + j] = s;
				}
			return FromArray(r);
		}

		public static Matrix Invert(Matrix m)
		{
			// Gauss-Jordan elimination on [m | I].
			double[,] a = new double[4, 8];
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++) a[i, j] = m[i * 4 + j];
				a[i, 4 + i] = 1.0;
			}
			// Elimination runs in double with partial pivoting, so results may differ in the last
			// bits from FNA's float cofactor inverse.
			for (int c = 0; c < 4; c++)
			{
				int p = c;
				for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
				// A singular matrix is returned unchanged here, whereas FNA's Invert divides by
				// the zero determinant and gives infinite or NaN entries.
				if (a[p, c] == 0.0) return m;
				for (int j = 0; j < 8; j++) { double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
				double d = a[c, c];
				for (int j = 0; j < 8; j++) a[c, j] /= d;
				for (int r = 0; r < 4; r++)
				{
					if (r == c || a[r, c] == 0.0) continue;
					double f = a[r, c];
					for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
				}
			}
			float[] res = new float[16];
			for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) res[i * 4 + j] = (float)a[i, 4 + j];
			return FromArray(res);
		}

		public static Matrix operator *(Matrix a, Matrix b) => Multiply(a, b);
		public static bool operator ==(Matrix a, Matrix b)
		{
			for (int i = 0; i < 16; i++) if (a[i] != b[i]) return false;
			return true;
		}
		public static bool operator !=(Matrix a, Matrix b) => !(a == b);
		public bool Equals(Matrix other) => this == other;
		public override bool Equals(object obj) => obj is Matrix m && this == m;
		public override int GetHashCode() { int h = 17; for (int i = 0; i < 16; i++) h = h * 31 + this[i].GetHashCode(); return h; }
	}
}
