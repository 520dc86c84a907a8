/*
 * Hands OpcodePatch a 21-byte pattern with three wildcard bytes, together with the offset 0x0A
 * inside it and the byte 0xEB. At offset 0x0A the pattern holds 0x73.
 */
namespace ELRIRIXPatch
{
    internal sealed class DiskSpaceWarning : OpcodePatch
    {
        /// <summary>
        /// Instance field that Code returns as is.
        /// </summary>
        private byte?[] code = {
            0x0F, 0xAF, 0x44, 0x24, null, 0x3D, 0x00, 0x70, 0x17, 0x00, 0x73, null,
            0x8D, 0x4C, 0x24, null, 0x68, 0xC1, 0x0A, 0x00, 0x00
        };

        protected override byte?[] Code
        {
            get { return code; }
        }

        protected override int At
        {
            // Index 10 in code: the 0x73 between the fixed 0x00 and the wildcard that follows it.
            get { return 0x0A; }
        }

        internal override byte PatchedByte
        {
            get { return 0xEB; }
        }

        public override string Name
        {
            get { return "Keine falsche Warnung „Festplatte fast voll“ beim Speichern"; }
        }

        public override string Title
        {
            get { return "Große Festplatten"; }
        }

        public override PatchGroup Group
        {
            get { return PatchGroup.Patches; }
        }

        public override uint Flag
        {
            get { return 1u << 5; }
        }

    }
}
