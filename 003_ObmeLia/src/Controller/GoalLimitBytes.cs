using System;
using System.Linq;

namespace ObmeLia.Controller
{
    /// <summary>
    /// The code bytes of the goal limits: the search patterns in front of the three sites, and the
    /// original and patched bytes at each site. None of these bytes is known from the code; each
    /// must match the game's code at Settings.GoalLimitSiteOffset, GoalHomeBrakeSiteOffset and
    /// GoalAwayBrakeSiteOffset (the pattern first, the site bytes right after it).
    /// </summary>
    internal static class GoalLimitBytes
    {
        /// <summary>Not known from the code: the bytes in front of the limit window.</summary>
        internal static readonly byte[] LimitPattern = { 0x0F, 0xBF, 0x46, 0x0E, 0x03, 0xC1 };

        /// <summary>Not known from the code: the bytes in front of the home brake jump.</summary>
        internal static readonly byte[] HomeBrakePattern = { 0x66, 0x8B, 0x46, 0x0E, 0x66, 0x3B, 0x46, 0x10 };

        /// <summary>Not known from the code: the bytes in front of the away brake jump.</summary>
        internal static readonly byte[] AwayBrakePattern = { 0x66, 0x8B, 0x46, 0x10, 0x66, 0x3B, 0x46, 0x0E };

        /// <summary>
        /// Not known from the code: the 8-byte limit window as the game has it and as patched
        /// (the limit raised from 10 to 127 goals in the compare and in the clamp).
        /// </summary>
        private static readonly byte[] LimitOriginal = { 0x83, 0xF8, 0x0A, 0x7E, 0x05, 0xB8, 0x0A, 0x00 };
        private static readonly byte[] LimitPatched = { 0x83, 0xF8, 0x7F, 0x7E, 0x05, 0xB8, 0x7F, 0x00 };

        /// <summary>
        /// Not known from the code: the brake's conditional short jump and the unconditional one
        /// that always skips the brake.
        /// </summary>
        private const byte BrakeJumpOriginal = 0x7E;
        private const byte BrakeJumpPatched = 0xEB;

        internal sealed class Site
        {
            internal Site(bool patched, byte[] originalBytes, byte[] patchedBytes, int offset)
            {
                Patched = patched;
                OriginalBytes = originalBytes;
                PatchedBytes = patchedBytes;
                Offset = offset;
            }

            internal bool Patched { get; }
            internal byte[] OriginalBytes { get; }
            internal byte[] PatchedBytes { get; }
            /// <summary>Where the differing bytes start in the window that was read.</summary>
            internal int Offset { get; }
        }

        /// <summary>The limit window's site, or null when the 8 bytes are neither form.</summary>
        internal static Site Limit(byte[] window)
        {
            // Only the bytes that differ between the two forms are written.
            int first = 0;
            while (LimitOriginal[first] == LimitPatched[first])
                first++;
            int last = LimitOriginal.Length - 1;
            while (LimitOriginal[last] == LimitPatched[last])
                last--;
            byte[] original = new byte[last - first + 1];
            byte[] patched = new byte[original.Length];
            Array.Copy(LimitOriginal, first, original, 0, original.Length);
            Array.Copy(LimitPatched, first, patched, 0, patched.Length);
            if (window.SequenceEqual(LimitOriginal))
                return new Site(false, original, patched, first);
            if (window.SequenceEqual(LimitPatched))
                return new Site(true, original, patched, first);
            return null;
        }

        /// <summary>A brake jump's site, or null when the byte is neither form.</summary>
        internal static Site Jump(byte opcode)
        {
            if (opcode != BrakeJumpOriginal && opcode != BrakeJumpPatched)
                return null;
            return new Site(opcode == BrakeJumpPatched, new[] { BrakeJumpOriginal }, new[] { BrakeJumpPatched }, 0);
        }
    }
}
