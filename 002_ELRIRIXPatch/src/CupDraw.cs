/*
 * Redirects a single call, found right after the 25-byte Head sequence, from the GetBitmapBits
 * import to a helper routine placed at the end of the last executable section. Find reads the PE
 * headers to get four import addresses and that section. It fills the helper's three import slots
 * through HelperBytes, places the helper with HelperAt and computes a relative call to it. The
 * image must be wholly original or wholly patched: the call and the helper area are checked
 * against each other, and any mismatch yields null. The result is two Sites, helper first, then
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELRIRIXPatch
{
    internal sealed class CupDraw : Patch
    {
        /// <summary>
        /// The PE section flag for executable memory, 0x20000000.
        /// </summary>
        private const uint Executable = 1 << 29;

        // Offsets into Helper of the pointers backpatched
        // by Find.
        private const int GetDCAt = 66;
        /// <summary>
        /// Worked: 66 + 26 = 92 here and 66 + 37 = 103 below; each slot takes a four-byte address.
        /// </summary>
        private const int GetDIBitsAt = GetDCAt + 26;
        private const int ReleaseDCAt = GetDCAt + 37;

        public override string Name
        {
            get { return "Vereinsnamen bei der Pokalauslosung richtig darstellen"; }
        }

        public override string Title
        {
            get { return "Pokalauslosung"; }
        }

        public override PatchGroup Group
        {
            get { return PatchGroup.Patches; }
        }

        public override uint Flag
        {
            get { return 1u << 8; }
        }

        public override IEnumerable<byte?[]> Patterns
        {
            get
            {
                yield return OriginalPattern;
                yield return PatchedPattern;
            }
        }

        /// <summary>
        /// Twenty-five bytes with one four-byte wildcard; the call that Find rewrites starts right
        /// after them.
        /// </summary>
        private static readonly byte?[] Head = {
            0x53, 0x6A, 0x00, 0xFF, 0x15, null, null, null, null, 0x8B, 0x96,
            0x10, 0x80, 0x00, 0x00, 0x8D, 0x4E, 0x0C,
            0x51, 0x68, 0x00, 0x20, 0x00, 0x00, 0x52
        };

        /// <summary>
        /// Both patterns end in a six-byte call, so the site has the same size in either state.
        /// Find rebuilds this original ending as callGetBitmapBits.
        /// </summary>
        private static readonly byte?[] OriginalPattern = Head
            .Concat(new byte?[] { 0xFF, 0x15, null, null, null, null })
            .ToArray();

        /// <summary>
        /// Find rebuilds this patched ending as callHelper.
        /// </summary>
        private static readonly byte?[] PatchedPattern = Head
            .Concat(new byte?[] { 0xE8, null, null, null, null, 0x90 })
            .ToArray();

        /// <summary>
        /// 177 bytes; the four bytes at each of GetDCAt, GetDIBitsAt and ReleaseDCAt are zero here
        /// and are overwritten by HelperBytes.
        /// </summary>
        private static readonly byte[] Helper = {
            0x55, 0x53, 0x83, 0xEC, 0x34, 0xC7, 0x04, 0x24, 0x28, 0, 0, 0,
            0xC7, 0x44, 0x24, 0x04, 0x80, 0, 0, 0, 0xC7, 0x44, 0x24, 0x08,
            0xE0, 0xFF, 0xFF, 0xFF, 0xC7, 0x44, 0x24, 0x0C, 0x01, 0x00, 0x10,
            0x00,
            0x33, 0xC0, 0x89, 0x44, 0x24, 0x10, 0x89, 0x44, 0x24, 0x14, 0x89, 0x44, 0x24,
            0x18, 0x89, 0x44, 0x24, 0x1C, 0x89, 0x44, 0x24, 0x20, 0x89, 0x44, 0x24, 0x24, 0x6A, 0x00, 0xFF,
            0x15, 0, 0, 0, 0,
            0x8B, 0xD8, 0x8B, 0xCC, 0x6A, 0x00, 0x51,
            0xFF, 0x74, 0x24, 0x50, 0x6A, 0x20, 0x6A, 0x00,
            0xFF, 0x74, 0x24, 0x54, 0x53, 0xFF, 0x15, 0, 0, 0, 0,
            0x8B, 0xE8, 0x53, 0x6A, 0x00, 0xFF, 0x15,
            0, 0, 0, 0,
            0x81, 0xBE, 0x40, 0x80, 0, 0, 0xE0, 0x07, 0, 0, 0x75, 0x30, 0x8B, 0x54,
            0x24, 0x48, 0xB9, 0x00, 0x10, 0, 0, 0x0F, 0xB7, 0x02, 0x8B, 0xD8, 0x81, 0xE3,
            0x1F, 0x00, 0x00, 0x00, 0x25, 0xE0, 0x7F, 0x00, 0x00, 0xD1, 0xE0, 0x0B, 0xD8,
            0x25, 0x00, 0x04, 0x00, 0x00, 0xC1, 0xE8, 0x05, 0x0B, 0xC3, 0x66, 0x89, 0x02, 0x83, 0xC2, 0x02,
            0x49, 0x75, 0xD9, 0x8B, 0xC5, 0x83, 0xC4, 0x34, 0x5B, 0x5D, 0xC2, 0x0C, 0x00
        };

        internal static byte[] HelperBytes(uint getDC, uint getDIBits, uint releaseDC)
        {
            // Cloned so the shared Helper array stays unchanged and every call starts from zeroed
            // slots.
            var helper = (byte[]) Helper.Clone();
            BitConverter.GetBytes(getDC).CopyTo(helper, GetDCAt);
            BitConverter.GetBytes(getDIBits).CopyTo(helper, GetDIBitsAt);
            BitConverter.GetBytes(releaseDC).CopyTo(helper, ReleaseDCAt);
            return helper;
        }

        internal static PeFile.Section LastSection(PeFile pe)
        {
            // Returns the last section, in pe.Sections order, that has the executable bit set,
            // skipping two sections by name; gives null when none qualifies.
            return pe.Sections.LastOrDefault(s => (s.Characteristics & Executable) != 0 && s.Name != ".a2v101" && s.Name != ".a2int");
        }

        internal static long HelperAt(PeFile.Section section)
        {
            // Ends the helper at or before the section's raw end and aligns its start down to 16.
            // Example: Raw 0x400 and RawSize 0x1000 give an end of 0x1400; 0x1400 - 177 = 0x134F,
            // which rounds down to 0x1340.
            return (section.Raw + section.RawSize - Helper.Length) & ~0xF;
        }

        public override Site[] Find(byte[] image)
        {
            var originals = FindAll(image, OriginalPattern);
            var patches = FindAll(image, PatchedPattern);
            // No match, or more than one in either form, leaves no single place to rewrite, so
            // Find gives up.
            if (originals.Count + patches.Count != 1)
                return null;

            PeFile pe = PeFile.Read(image);
            // imports[0] is the replaced import and imports[1..3] fill Helper, in that order. A zero
            // means the PE was unreadable or lacks the import.
            uint[] imports = new[] { "GetBitmapBits", "GetDC", "GetDIBits", "ReleaseDC" }
                .Select(name => pe != null && pe.Imports.TryGetValue(name, out var address) ? address : 0).ToArray();
            // Checked together with the imports, so any lookup failure returns null before pe is
            // used further.
            PeFile.Section lastSection = pe == null ? null : LastSection(pe);
            if (imports.Contains(0u) || lastSection == null)
                return null;

            bool isPatched = patches.Count == 1;
            // Offset of the six-byte call, directly after Head.
            long call = (isPatched ? patches[0] : originals[0]) + Head.Length;
            long helper = HelperAt(lastSection);
            // A negative result from VaAt for either offset is treated as failure.
            long callVa = pe.VaAt(call), helperVa = pe.VaAt(helper);
            if (callVa < 0 || helperVa < 0)
                return null;

            var helperBytes = HelperBytes(imports[1], imports[2], imports[3]);
            // FF 15 followed by the address found for GetBitmapBits; these are exactly the six
            // bytes the original pattern leaves open at its end.
            var callGetBitmapBits = new byte[] { 0xFF, 0x15 }.Concat(BitConverter.GetBytes((int) imports[0])).ToArray();
            // The rel32 operand counts from the end of the five-byte E8 instruction, and a
            // trailing 0x90 pads it to six bytes. Example: callVa 0x401000 and helperVa 0x405340
            // give 0x405340 - 0x401005 = 0x433B.
            var callHelper = new byte[] { 0xE8 }.Concat(BitConverter.GetBytes((int) (helperVa - (callVa + 5)))).Concat(new byte[] { 0x90 }).ToArray();
            // In the patched state the call must already target this helper and the helper bytes
            // must be present. In the original state the call must use the GetBitmapBits import
            // and the helper area must still be all zero.
            if (!image.Skip((int) call).Take(6).SequenceEqual(isPatched ? callHelper : callGetBitmapBits) ||
                !image.Skip((int) helper).Take(helperBytes.Length).SequenceEqual(isPatched ? helperBytes : new byte[helperBytes.Length])
            )
                return null;

            // The helper Site's Original is an all-zero span of the helper's length, which matches
            // what the check above requires.
            return new Site[] {
                new Site {
                    Offset = helper,
                    Original = new byte[helperBytes.Length],
                    Patched = helperBytes,
                    IsPatched = isPatched
                },
                new Site {
                    Offset = call,
                    Original = callGetBitmapBits,
                    Patched = callHelper,
                    IsPatched = isPatched
                }
            };
        }
    }

}
