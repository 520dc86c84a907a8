/*
 * Toggles two code sites inside the display wrapper DLL that AnimationEdge also checks for its
 * name. Sites requires that name, collects both unpatched and patched matches of the byte pair,
 * and accepts them only when exactly Places sites are found, all in the same state. State reads
 * the first site, and Switch rewrites a copy of the DLL at every site before storing it.
 */
using System;
using System.Linq;

namespace ELRIRIXPatch
{
    internal sealed class WrapperClipping : FilePatch
    {
        public override string Name
        {
            get { return "Keine Verzögerung nach Mausklicks mit manchen Grafikkarten"; }
        }

        public override string Title
        {
            get { return "Mausklicks"; }
        }

        internal static readonly byte[] Original = ("8b8424e80200006844463136c1e80923c56a03").Hex();

        /// <summary>
        /// Both sequences are 19 bytes long, so either can be written over the other at a site.
        /// </summary>
        internal static readonly byte[] Patched = ("8b8424e80200006844463136"
            + "b8010000006a03").Hex();

        /// <summary>
        /// Any other count, such as one original plus one patched site or three matches of any
        /// kind, makes Sites return null.
        /// </summary>
        private const int Places = 2;

        internal static Site[] Sites(byte[] wrapper)
        {
            if (wrapper == null || Patch.FindAll(wrapper, Patch.Exact(AnimationEdge.WrapperName)).Count == 0) return null;
            var sites = Patch.FindAll(wrapper, Patch.Exact(Original)).Select(at => new Site {Offset = at, Original = Original, Patched = Patched})
                .Concat(Patch.FindAll(wrapper, Patch.Exact(Patched)).Select(at => new Site {Offset = at, Original = Original, Patched = Patched, IsPatched = true})).ToArray();
            // All sites must share the first one's state, so a half-switched file is reported as
            // Unknown.
            return sites.Length == Places && sites.All(s => s.IsPatched == sites[0].IsPatched) ? sites : null;
        }

        public override FileState State(GameFiles files)
        {
            var sites = Sites(files.Read(AnimationEdge.Wrapper));
            return sites != null ? (sites[0].IsPatched ? FileState.On : FileState.Off) : FileState.Unknown;
        }

        public override void Switch(GameFiles files, bool on)
        {
            var ddraw = (byte[]) files.Read(AnimationEdge.Wrapper).Clone();
            var sites = Sites(ddraw);
            // Returns without writing when the sites already match the requested state.
            if (sites[0].IsPatched == on) return;
            foreach (var site in sites) (on ? site.Patched : site.Original).CopyTo(ddraw, site.Offset);
            files.Write(AnimationEdge.Wrapper, ddraw);
        }
    }
}
