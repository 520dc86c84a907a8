/*
 * Switches two code sites in the game executable between their original and patched byte
 * sequences. Sites finds each site by searching the image for either sequence. For the blit pair,
 * it first writes the executable's own import values for GetClientRect and CopyRect into the
 * templates. It reports the sites only when each is found exactly once and both agree on their
 * state. State also requires the display wrapper DLL to contain the wrapper name before it reports
 * Off, and Switch stores a rewritten copy of the executable.
 */
using System.Collections.Generic;

namespace ELRIRIXPatch
{
    internal sealed class AnimationEdge : FilePatch
    {
        public override string Name
        {
            get { return "Kein schwarzer Strich an den Animationen (z. B. im Hauptmenü)"; }
        }

        public override string Title
        {
            get { return "Animationen"; }
        }

        internal const string Wrapper = "ddraw.dll";

        /// <summary>
        /// Encoding.Unicode gives UTF-16 little-endian bytes, so this matches the text only where
        /// the wrapper stores it in that encoding.
        /// </summary>
        internal static readonly byte[] WrapperName = System.Text.Encoding.Unicode.GetBytes("GOG.com DirectX 1-7 wrapper");

        /// <summary>
        /// Each original/patched pair has the same length (28 bytes here, 27 for the blit pair), so
        /// either can be written over the other at a found offset.
        /// </summary>
        internal static readonly byte[] WindowOriginal = "03ca8944241003c7894c241c83c4048bcec7464c0000000089442414".Hex();
        internal static readonly byte[] WindowPatched = "03ca498944241003c748894c241c83c4048bce83664c008944241490".Hex();

        internal static readonly byte[] BlitOriginal = ("8b461c8d5424285250ff15000000008b96800400008d"
            + "4c24105152").Hex();
        internal static readonly byte[] BlitPatched = ("8d4424188d5424285052ff15000000008b561c8d4c24"
            + "1051529090").Hex();

        /// <summary>
        /// Index of the four zero bytes after the 0xFF 0x15 pair in BlitOriginal (bytes 11 to 14).
        /// CopyRectAt is 12 because BlitPatched has one more byte before that pair.
        /// </summary>
        private const int GetClientRectAt = 11;

        private const int CopyRectAt = 12;

        internal static Site[] Sites(byte[] image)
        {
            var pe = PeFile.Read(image);
            uint getClientRect, copyRect;
            // Null here, as for any ambiguous match below, makes State report Unknown.
            if (pe == null || !pe.Imports.TryGetValue("GetClientRect", out getClientRect) || !pe.Imports.TryGetValue("CopyRect", out copyRect)) return null;
            var window = Place(image, WindowOriginal, WindowPatched);
            // The blit templates only match once the image's own import values are filled in.
            var blit = Place(image, WithEntry(BlitOriginal, GetClientRectAt, getClientRect), WithEntry(BlitPatched, CopyRectAt, copyRect));
            // A mixed state, with one site patched and the other not, yields null rather than a
            // partial set.
            return window != null && blit != null && window.IsPatched == blit.IsPatched ? new[] {window, blit} : null;
        }

        internal static byte[] WithEntry(byte[] code, int at, uint entry)
        {
            // Cloning keeps the static templates unchanged. BitConverter writes the four bytes in
            // machine order, which is little-endian on x86 and x64.
            var patched = (byte[]) code.Clone();
            System.BitConverter.GetBytes(entry).CopyTo(patched, at);
            return patched;
        }

        private static Site Place(byte[] image, byte[] original, byte[] patched)
        {
            var originals = Patch.FindAll(image, Patch.Exact(original));
            var patches = Patch.FindAll(image, Patch.Exact(patched));
            // Exactly one hit across both patterns is required. Zero hits, or two hits of either
            // pattern, gives null, so no ambiguous offset is ever written.
            if (originals.Count + patches.Count != 1) return null;
            var isPatched = patches.Count == 1;
            return new Site {Offset = isPatched ? patches[0] : originals[0], Original = original, Patched = patched, IsPatched = isPatched};
        }

        public override FileState State(GameFiles files)
        {
            var sites = Sites(files.Exe);
            if (sites == null) return FileState.Unknown;
            // Checking the first site is enough, because Sites only returns both sites when they
            // agree.
            if (sites[0].IsPatched) return FileState.On;
            var ddraw = files.Read(Wrapper);
            // Off is reported only when the wrapper file exists and contains its name; otherwise
            // the result is Unknown.
            return ddraw != null && Patch.FindAll(ddraw, Patch.Exact(WrapperName)).Count > 0 ? FileState.Off : FileState.Unknown;
        }

        public override void Switch(GameFiles files, bool on)
        {
            var patched = (byte[]) files.Exe.Clone();
            // Sites runs on the copy, and every site is overwritten with the full target sequence
            // even if it already holds it.
            foreach (var site in Sites(patched)) (on ? site.Patched : site.Original).CopyTo(patched, site.Offset);
            files.Exe = patched;
        }
    }
}
