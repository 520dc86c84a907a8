/*
 * Replaces the five-byte push at PushAt inside one 31-byte code sequence with the fixed Patched
 * bytes. Find accepts the sequence only when the four bytes at index 2 equal those at index 27. In
 * the original state the push operand must also be that value minus 24. PushGuid rebuilds that
 * push, so it can serve as the Site's Original even after patching.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELRIRIXPatch
{
    internal sealed class DefaultSoundDevice : Patch
    {
        private static readonly byte[] Patched = { 0x56, 0x90, 0x90, 0x90, 0x90 };
        /// <summary>
        /// The push operand is a wildcard here; Find checks it against the expected value.
        /// </summary>
        private static readonly byte?[] OriginalPattern = Pattern(new byte?[] { 0x68, null, null, null, null });
        /// <summary>
        /// Same layout, with the five Patched bytes in place of the push.
        /// </summary>
        private static readonly byte?[] PatchedPattern = Pattern(Exact(Patched));
        /// <summary>
        /// PushAt is the index of the replaced push. Its operand lies 24 bytes below the address at
        /// index 2, which also reappears at index PushAt + 21 as the mov's store target.
        /// </summary>
        private const int PushAt = 6, GuidBeforePointer = PushAt + 18;

        private static byte?[] Pattern(byte?[] push) {
            // Six prefix bytes, the five-byte push, then twenty bytes, 31 in all; the last four
            // form the wildcard at PushAt + 21 = 27.
            return new byte?[] { 0x56, 0x68, null, null, null, null }
                .Concat(push)
                .Concat(new byte?[] { 0xE8, null, null, null, null, 0x85, 0xC0, 0x74, 0x15, 0xE8, null, null, null, null, 0x89, 0x35, null, null, null, null })
                .ToArray();
        }

        public override string Name
        {
            get { return "Ton über das Standard-Audiogerät von Windows"; }
        }

        public override string Title
        {
            get { return "Audiogerät"; }
        }

        public override PatchGroup Group
        {
            get { return PatchGroup.Patches; }
        }

        public override uint Flag
        {
            get { return 1u << 4; }
        }

        public override IEnumerable<byte?[]> Patterns
        {
            get
            {
                yield return OriginalPattern;
                yield return PatchedPattern;
            }
        }

        internal static byte[] PushGuid(int pointer)
        {
            // Example: pointer 0x00501000 gives operand 0x00500FE8 and the bytes 68 E8 0F 50 00.
            return new byte[] { 0x68 }.Concat(BitConverter.GetBytes(pointer - GuidBeforePointer)).ToArray();
        }

        public override Site[] Find(byte[] image)
        {
            var originals = FindAll(image, OriginalPattern);
            var patches = FindAll(image, PatchedPattern);
            if (originals.Count + patches.Count != 1)
                return null;

            bool isPatched = patches.Count == 1;
            int at = (int) (isPatched ? patches[0] : originals[0]);
            int pointer = BitConverter.ToInt32(image, at + 2);
            // Index 2 and index 27 must hold the same dword; otherwise this is not the expected
            // code.
            if (BitConverter.ToInt32(image, at + PushAt + 21) != pointer)
                return null;

            byte[] push = PushGuid(pointer);
            // Only checked in the original state, because patching overwrites these bytes; in the
            // patched state the rebuilt push is used as is.
            if (!isPatched && !image.Skip(at + PushAt).Take(push.Length).SequenceEqual(push))
                return null;

            return new Site[] {
                new Site {
                    // Patched is cloned so that changes to the Site's array cannot reach the
                    // static field.
                    Offset = at + PushAt,
                    Original = push,
                    Patched = (byte[]) Patched.Clone(),
                    IsPatched = isPatched
                }
            };
        }
    }

}
