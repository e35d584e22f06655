// Replacement for Klak's XXHash helper, handing on to System.IO.Hashing's XxHash32.
using System;
using System.IO.Hashing;

namespace Klak.Math
{
    public struct XXHash
    {
        public int seed;
        public XXHash(int seed) { this.seed = seed; }

        public uint GetHash(int data) { return XxHash32.HashToUInt32(BitConverter.GetBytes(data), seed); }

        /// <summary>
        /// A value from 0 to 1 that depends only on seed and data.
        /// </summary>
        public float Value01(int data) { return GetHash(data) / (float)uint.MaxValue; }
    }
}
