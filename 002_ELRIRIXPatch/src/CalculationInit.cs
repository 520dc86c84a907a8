/*
 * Supplies RewritePatch with two eleven-byte sequences that have no wildcards, so FindOnce matches
 * whichever one occurs exactly once and Adjust copies both unchanged into the Site.
 */
namespace ELRIRIXPatch
{
    internal sealed class CalculationInit : RewritePatch
    {
        // Original
        // 66 C7 86 48 0D 01 00 00 00 8B C6
        // Patched
        // 8B C6 83 A6 46 0D 01 00 00 90 90

        internal override byte?[] OriginalCode
        {
            get
            {
                // The array has no wildcard bytes, so the image must match it byte for byte and
                // nothing is carried over from the match.
                return Exact(new byte[] {
                    0x66, 0xC7, 0x86, 0x48, 0x0D, 0x01, 0x00, 0x00, 0x00, 0x8B, 0xC6 
                });
            }
        }

        internal override byte?[] PatchedCode
        {
            get
            {
                // Same length as the original sequence, so the rewrite replaces exactly the
                // matched span.
                return Exact(new byte[] { 
                    0x8B, 0xC6, 0x83, 0xA6, 0x46, 0x0D, 0x01, 0x00, 0x00, 0x90, 0x90
                });
            }
        }

        public override string Name
        {
            get { return "Kein Hänger beim Öffnen der Kalkulation in der Vorsaison"; }
        }

        public override string Title
        {
            get { return "Kalkulation"; }
        }

        public override PatchGroup Group
        {
            get { return PatchGroup.Patches; }
        }

        public override uint Flag
        {
            // Bit 9; the other patch classes here use bits 4 to 8 and 11.
            get { return 1u << 9; }
        }

    }
}
