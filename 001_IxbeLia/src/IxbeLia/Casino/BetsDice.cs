/*
 * Draws uniform random integers from one shared cryptographic generator, redrawing raw 32-bit
 * values that would bias the modulo.
 */
using System;
using System.Security.Cryptography;

namespace IxbeLia.Casino
{
    internal static class BetsDice
    {
        private static readonly RNGCryptoServiceProvider _rng = new RNGCryptoServiceProvider();

        // [0, max), unbiased (rejection sampling)
        public static int Next(int max)
        {
            byte[] buf = new byte[4];
            // The top values that would make the modulo uneven are redrawn. For max 10 the limit
            // is 4294967290, so the six values from 4294967290 up are redrawn. max must be at
            // least 1.
            uint limit = uint.MaxValue - uint.MaxValue % (uint) max;
            uint n;
            do { _rng.GetBytes(buf); n = BitConverter.ToUInt32(buf, 0); } while (n >= limit);
            return (int) (n % (uint) max);
        }

        /// <summary>
        /// A seed in [0, int.MaxValue).
        /// </summary>
        public static int Seed() { return Next(int.MaxValue); }
    }
}
