/*
 * Builds both RewritePatch sequences from one template that differs only in six bytes placed
 * before a closing FF 15 call with a four-byte wildcard. The two variants have equal length, so
 * the wildcard sits at the same offset in both and RewritePatch can carry its bytes across.
 */
using System.Linq;

namespace ELRIRIXPatch
{
    internal sealed class DisplayModeRestore : RewritePatch
    {
        /// <summary>
        /// The byte before the wildcard is 0x15, not 0xE8 or 0xE9, so IsDisplacement rejects it and
        /// Adjust copies those four bytes unchanged.
        /// </summary>
        private static byte?[] Code(params byte[] clearOrFlags)
        {
            return new byte?[] {
                0xF3, 0xAB, 0xBF, 0xE0, 1, 0, 0, 0x53, 0x52, 0x66, 0xC7, 0x86,
                0x74, 1, 0, 0, 0x9C, 0, 0x66, 0x89, 0x9E, 0x76, 1, 0, 0,
                0xC7, 0x86, 0x78, 1, 0, 0, 0, 0, 0x5C, 0, 0xC7, 0x86, 0xBC, 1, 0,
                0, 0x80, 0x02, 0, 0, 0x89, 0xBE, 0xC0, 1, 0, 0, 0xC7, 0x86, 0xB8,
                1, 0, 0, 0x10, 0, 0, 0
            }.Concat(clearOrFlags.Select(b => (byte?) b)).Concat(new byte?[] {
                0xFF, 0x15, null, null, null, null
            }).ToArray();
        }

        internal override byte?[] OriginalCode
        {
            get { return Code(0x89, 0x9E, 0xC8, 1, 0, 0); }
        }

        internal override byte?[] PatchedCode
        {
            // Also six bytes, which keeps the template 73 bytes long in both states.
            get { return Code(0xC6, 0x44, 0x24, 4, 4, 0x90); }
        }

        public override string Name
        {
            get { return "Desktop-Auflösung auch nach einem Absturz zurückholen"; }
        }

        public override string Title
        {
            get { return "Bildschirmauflösung"; }
        }

        public override PatchGroup Group
        {
            get { return PatchGroup.Patches; }
        }

        public override uint Flag
        {
            get { return 1u << 7; }
        }
    }
}
