/*
 * Small byte-array helpers: a copy that clamps to the array bounds, and two parsers that turn hex
 * text into bytes, one exact and one allowing wildcards.
 */
using System;
using System.Linq;

namespace ELRIRIXPatch
{
    internal static class Bytes
    {
        internal static byte[] Slice(this byte[] bytes, long at, int length)
        {
            // Length is clamped to what remains after at, and to zero past the end. For example, a
            // 10-byte array with at 8 and length 5 gives 2 bytes.
            var slice = new byte[Math.Max(0, Math.Min(length, bytes.Length - at))];
            Array.Copy(bytes, Math.Min(at, bytes.Length), slice, 0, slice.Length);
            return slice;
        }

        internal static byte[] Hex(this string hex)
        {
            // Reads pairs of hex digits; an odd trailing digit is ignored and a non-hex pair
            // throws FormatException.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        // Dasselbe mit ?? an Stellen, auf die es nicht ankommt.
        internal static byte?[] Pattern(this string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(2 * i, 2))
                .Select(b => b == "??" ? (byte?) null : Convert.ToByte(b, 16)).ToArray();
        }
    }
}
