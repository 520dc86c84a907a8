/*
 * Gives RewritePatch two 32-byte sequences that share a ten-byte prefix with a single four-byte
 * wildcard after 0xE8. The wildcard lies at indices 6 to 9 in both, so IsDisplacement accepts it
 * in each and the shift foundHoles[x] - holes[x] is 0. Adjust therefore carries the matched
 * operand over unchanged.
 */
namespace ELRIRIXPatch
{
    internal sealed class SquadLimit : RewritePatch
    {
        /// <summary>
        /// Instance fields; the getters return these same arrays on every read.
        /// </summary>
        private byte?[] originalCode = {
            0x8B, 0x44, 0x24, 0x04, 0x50, 0xE8, null, null, null, null,
            0x83, 0xC4, 0x04, 0x33, 0xC9, 0x66, 0x3D, 0x1E, 0x00, 0x0F,
            0x9D, 0xC1, 0x8B, 0xC1, 0xC3, 0x90, 0x90, 0x90, 0x90, 0x90,
            0x90, 0x90
        };

        /// <summary>
        /// Same length as originalCode, so the rewrite covers exactly the matched 32 bytes.
        /// </summary>
        private byte?[] patchedCode = {
            0x8B, 0x44, 0x24, 0x04, 0x50, 0xE8, null, null, null, null,
            0x59, 0x66, 0x3D, 0x1E, 0x00, 0x7D, 0x08, 0x66, 0x83, 0xB9,
            0xE6, 0x00, 0x00, 0x00, 0x1E, 0x0F, 0x9D, 0xC0, 0x0F, 0xB6,
            0xC0, 0xC3
        };

        internal override byte?[] OriginalCode
        {
            get { return originalCode; }
        }

        internal override byte?[] PatchedCode
        {
            get { return patchedCode; }
        }

        public override string Name
        {
            get { return "Kader nicht über 30 Spieler wachsen lassen"; }
        }

        public override string Title
        {
            get { return "Kadergröße"; }
        }

        public override PatchGroup Group
        {
            get { return PatchGroup.Patches; }
        }

        public override uint Flag
        {
            get { return 1u << 6; }
        }
    }
}
