/*
 * Defines a 142-byte RewritePatch pair that shares Head and Tail and differs only in a 125-byte
 * middle block. Head and Tail each carry one four-byte wildcard, so both sequences have eight
 * holes in the same order, which Adjust needs in order to fill them by index. Because both middle
 * blocks have the same length, the Tail wildcard sits at the same offset in both sequences.
 */
using System.Linq;

namespace ELRIRIXPatch
{
    internal sealed class PictureButtonInit : RewritePatch
    {
        // Original
        // 33 C0 B9 ? ? ? ? 89 46 5C 89 4E 58 89 46 64 89 4E 60 89 46 6C 89
        // 4E 68 89 86 A4 00 00 00 89 46 3C 66 89 46 46 66 89 46 48 89 46 50
        // 89 46 54 89 86 98 00 00 00 89 86 9C 00 00 00 89 86 A0 00 00 00 89
        // 86 B0 00 00 00 89 46 74 89 46 78 66 89 46 44 66 89 46 4A 66 89
        // 46 4C 89 86 B4 00 00 00 89 86 B8 00 00 00 89 86 BC 00 00 00 89
        // 86 C0 00 00 00 89 86 C4 00 00 00 89 86 C8 00 00 00 89 86 94
        // 00 00 00 C7 06 ? ? ? ? 8B C6 5E C3

        private static readonly byte?[] Head = {
            0x33, 0xC0, 0xB9, null, null, null, null
        };

        /// <summary>
        /// Builds a new array on every read, from Head, the fixed middle block and Tail.
        /// </summary>
        internal override byte?[] OriginalCode
        {
            get
            {
                // The Head wildcard follows 0xB9, not 0xE8 or 0xE9, so Adjust copies it exactly as
                // matched.
                return Head
                    .Concat(Exact(new byte[] { 
                        0x89, 0x46, 0x5C, 0x89, 0x4E, 0x58, 0x89, 0x46, 0x64, 0x89,
                        0x4E, 0x60, 0x89, 0x46, 0x6C, 0x89, 0x4E, 0x68, 0x89, 0x86,
                        0xA4, 0, 0, 0, 0x89, 0x46, 0x3C, 0x66, 0x89, 0x46, 0x46,
                        0x66, 0x89, 0x46, 0x48, 0x89, 0x46, 0x50, 0x89, 0x46, 0x54,
                        0x89, 0x86, 0x98, 0, 0, 0, 0x89, 0x86, 0x9C, 0, 0, 0,
                        0x89, 0x86, 0xA0, 0, 0, 0, 0x89, 0x86, 0xB0, 0, 0, 0,
                        0x89, 0x46, 0x74, 0x89, 0x46, 0x78, 0x66, 0x89, 0x46, 0x44,
                        0x66, 0x89, 0x46, 0x4A, 0x66, 0x89, 0x46, 0x4C, 0x89, 0x86,
                        0xB4, 0, 0, 0, 0x89, 0x86, 0xB8, 0, 0, 0, 0x89, 0x86, 0xBC,
                        0, 0, 0, 0x89, 0x86, 0xC0, 0, 0, 0, 0x89, 0x86, 0xC4,
                        0, 0, 0, 0x89, 0x86, 0xC8, 0, 0, 0, 0x89, 0x86, 0x94, 0, 0, 0
                    }))
                    .Concat(Tail)
                    .ToArray();
            }
        }

        /// <summary>
        /// Declared below OriginalCode, but only read when a getter runs, after the static
        /// initializers have completed. Its wildcard follows 0x06, so it is also copied verbatim.
        /// </summary>
        private static readonly byte?[] Tail = {
            0xC7, 0x06, null, null, null, null, 0x8B, 0xC6, 0x5E, 0xC3
        };

        internal override byte?[] PatchedCode
        {
            get
            {
                // The trailing thirteen 0x90 bytes pad the rewritten block to the original's 125
                // bytes, which keeps Tail at the same offset.
                return Head
                    .Concat(Exact(new byte[] {
                        0x89, 0x46, 0x5C, 0x89, 0x4E, 0x58, 0x89, 0x46, 0x64, 0x89,
                        0x4E, 0x60, 0x89, 0x46, 0x6C, 0x89, 0x4E, 0x68, 0x89, 0x46,
                        0x3C, 0x66, 0x89, 0x46, 0x44, 0x66, 0x89, 0x46, 0x46, 0x66,
                        0x89, 0x46, 0x48, 0x66, 0x89, 0x46, 0x4A, 0x66, 0x89, 0x46,
                        0x4C, 0x89, 0x46, 0x50, 0x89, 0x46, 0x54, 0x89, 0x46, 0x74,
                        0x89, 0x46, 0x78, 0x89, 0x46, 0x7C, 0x8D, 0x96, 0x80, 0, 0,
                        0, 0x89, 0x02, 0x89, 0x42, 0x4, 0x89, 0x42, 0x8, 0x89, 0x42,
                        0xC, 0x89, 0x42, 0x10, 0x89, 0x42, 0x14, 0x89, 0x42, 0x18,
                        0x89, 0x42, 0x1C, 0x89, 0x42, 0x20, 0x89, 0x42, 0x24, 0x89,
                        0x42, 0x30, 0x89, 0x42, 0x34, 0x89, 0x42, 0x38, 0x89, 0x42,
                        0x3C, 0x89, 0x42, 0x40, 0x89, 0x42, 0x44, 0x89, 0x42, 0x48,
                        0x90, 0x90, 0x90, 0x90, 0x90, 0x90, 0x90, 0x90, 0x90, 0x90,
                        0x90, 0x90, 0x90
                    }))
                    .Concat(Tail)
                    .ToArray();
            }
        }

        public override string Name
        {
            get { return "Knöpfe „A/B“ und „i“ in der Aufstellung an ihrem Platz"; }
        }

        public override string Title
        {
            get { return "Aufstellung"; }
        }

        public override PatchGroup Group
        {
            get { return PatchGroup.Patches; }
        }

        public override uint Flag
        {
            get { return 1u << 11; }
        }

    }
}
