/*
 * Locates a RewritePatch by requiring exactly one match of either sequence, then rebuilds both
 * sequences from the matched bytes so the Site can switch the span in either direction. Wildcards
 * act as carry-over slots: their image bytes are copied into the other sequence by position.
 * Four-byte relative call or jump operands are shifted when their offset differs between the
 * sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELRIRIXPatch
{
    /// <summary>
    /// Both patterns need the same number of holes in the same order. Adjust fills them by index
    /// from the matched bytes and throws if the target has more.
    /// </summary>
    internal abstract class RewritePatch : Patch
    {
        internal abstract byte?[] OriginalCode { get; }

        internal abstract byte?[] PatchedCode { get; }

        public override IEnumerable<byte?[]> Patterns
        {
            get
            {
                yield return OriginalCode;
                yield return PatchedCode;
            }
        }

        public override Site[] Find(byte[] image)
        {
            // Wraps the single Site, or passes null through when the match is missing or
            // ambiguous.
            Site one = FindOnce(image, OriginalCode, PatchedCode);
            return one == null ? null : new Site[] { one };
        }

        internal static Site FindOnce(byte[] image, byte?[] originalCode, byte?[] patchedCode)
        {
            List<long> originals = FindAll(image, originalCode);
            List<long> patches = FindAll(image, patchedCode);
            // A missing or repeated match gives null.
            if (originals.Count + patches.Count != 1)
                return null;

            bool isPatched = patches.Count == 1;
            long at = isPatched ? patches[0] : originals[0];
            byte?[] found = isPatched ? patchedCode : originalCode;
            int[] foundHoles = Holes(found);
            // The matched bytes at the wildcard positions, in ascending order; kept[x] belongs to
            // the x-th hole.
            byte[] kept = foundHoles.Select(i => image[at + i]).ToArray();

            // Fills every hole of code with the matched byte of the same ordinal; code with more
            // holes than the matched pattern throws on kept[x].
            byte[] Adjust(byte?[] code) {
                int[] holes = Holes(code);
                byte[] filled = code.Select(b => b.GetValueOrDefault()).ToArray();

                for (int x = 0; x < holes.Length; ++x)
                    filled[holes[x]] = kept[x];

                // Call and jump displacements are relative.
                for (int x = 0; x < holes.Length; ++x) {
                    // A displacement counts from the end of its instruction, so moving it by
                    // foundHoles[x] - holes[x] bytes keeps the same target. Example: displacement
                    // 0x100 found at hole 6 and placed at hole 10 becomes 0x100 + 6 - 10 = 0xFC.
                    if (IsDisplacement(code, holes, x) && IsDisplacement(found, foundHoles, x))
                        BitConverter.GetBytes(BitConverter.ToInt32(kept, x) + foundHoles[x] - holes[x]).CopyTo(filled, holes[x]);
                }

                return filled;
            }

            return new Site {
                Offset = at,
                Original = Adjust(originalCode),
                Patched = Adjust(patchedCode),
                IsPatched = isPatched
            };
        }

        private static int[] Holes(byte?[] code)
        {
            // Indices of the null entries, in ascending order.
            return Enumerable.Range(0, code.Length).Where(i => !code[i].HasValue).ToArray();
        }

        private static bool IsDisplacement(byte?[] code, int[] holes, int k)
        {
            int hole = holes[k];
            // True when hole k begins four consecutive holes, is preceded by 0xE8 or 0xE9, and
            // either ends the pattern or is followed by a fixed byte.
            return k + 3 < holes.Length && holes[k + 3] == hole + 3 &&
                (code[hole - 1] == 0xE8 || code[hole - 1] == 0xE9) &&
                (hole + 4 == code.Length || code[hole + 4].HasValue);
        }

    }

}
