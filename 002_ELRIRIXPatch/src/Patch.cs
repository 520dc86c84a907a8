using System.Collections.Generic;
using System.Linq;

namespace ELRIRIXPatch {
    /// <summary>
    /// One switch of the program. Code patches find their sites in the game exe; FilePatch
    /// subclasses read and write the game's files themselves.
    /// </summary>
    internal abstract class Patch {
        /// <summary>
        /// Tile order: the code patches, then the text patches, then the GOG patches. TextPatch
        /// applies the text patches in this order too.
        /// </summary>
        internal static IEnumerable<Patch> All { get; } = new Patch[] {
            new SquadLimit(), new CalculationInit(), new DisplayModeRestore(), new PictureButtonInit(),
            new DefaultSoundDevice(), new CupDraw(), new DiskSpaceWarning(),
            new TextTypos(), new Currency(), new CentreBack(), new CupNames(), new LeagueNames(),
            new GroupLetters(), new ContractTerms(),
            new AnimationEdge(), new WrapperClipping(), new DialogStyles()
        };

        /// <summary>The tile text and tooltip.</summary>
        public abstract string Name { get; }
        /// <summary>The tile heading.</summary>
        public abstract string Title { get; }
        public abstract PatchGroup Group { get; }
        /// <summary>
        /// The bit this patch sets in the msvfw32.dll of a packed game; 0 for patches that the DLL
        /// does not carry.
        /// </summary>
        public virtual uint Flag { get { return 0; } }
        /// <summary>The byte patterns Find looks for, original first.</summary>
        public virtual IEnumerable<byte?[]> Patterns { get { return new byte?[0][]; } }
        /// <summary>Null when the code is not found exactly once.</summary>
        public virtual Site[] Find(byte[] image) { return null; }
        /// <summary>Whether the patch needs a game exe in the folder.</summary>
        internal virtual bool NeedsExe { get { return true; } }

        /// <summary>
        /// Every offset where the pattern matches; a null in the pattern matches any byte. Matches
        /// may overlap.
        /// </summary>
        internal static List<long> FindAll(byte[] image, byte?[] pattern) {
            var found = new List<long>();
            if (image == null || pattern.Length == 0) return found;
            byte? first = pattern[0];
            for (long at = 0; at + pattern.Length <= image.Length; at++) {
                if (first.HasValue && image[at] != first.Value) continue;
                int i = 1;
                while (i < pattern.Length && (!pattern[i].HasValue || pattern[i].Value == image[at + i])) i++;
                if (i == pattern.Length) found.Add(at);
            }
            return found;
        }

        internal static byte?[] Exact(byte[] bytes) {
            return bytes.Select(b => (byte?) b).ToArray();
        }
    }

    /// <summary>
    /// A patch that reads its own state from the game files and switches them itself.
    /// </summary>
    internal abstract class FilePatch : Patch {
        public override PatchGroup Group { get { return PatchGroup.Gog; } }
        public abstract FileState State(GameFiles files);
        public abstract void Switch(GameFiles files, bool on);
    }

    /// <summary>
    /// A patch that changes one byte of Code, the opcode at At, to PatchedByte.
    /// </summary>
    internal abstract class OpcodePatch : Patch {
        protected abstract byte?[] Code { get; }
        protected abstract int At { get; }
        internal abstract byte PatchedByte { get; }

        private byte?[] PatchedCode {
            get {
                var code = (byte?[]) Code.Clone();
                code[At] = PatchedByte;
                return code;
            }
        }

        public override IEnumerable<byte?[]> Patterns {
            get {
                yield return Code;
                yield return PatchedCode;
            }
        }

        public override Site[] Find(byte[] image) {
            Site one = RewritePatch.FindOnce(image, Code, PatchedCode);
            return one == null ? null : new Site[] { one };
        }
    }

    /// <summary>
    /// Several patches behind one switch: it counts as applied when all members are, and
    /// switching it switches each member.
    /// </summary>
    internal abstract class GameBugs : Patch {
        internal abstract IEnumerable<Patch> Members { get; }
    }

    /// <summary>
    /// One place in a file: the bytes at Offset are Original or Patched, as IsPatched says.
    /// </summary>
    internal sealed class Site {
        public long Offset;
        public byte[] Original;
        public byte[] Patched;
        public bool IsPatched;
    }

    /// <summary>
    /// Fixed: the result is on disk, but the backup to undo it is not the original, so it cannot
    /// be switched off.
    /// </summary>
    internal enum FileState { Unknown, Off, On, Fixed }

    /// <summary>
    /// Indexes PatchForm.GroupTitles and Theme.Groups, so the order must stay.
    /// </summary>
    internal enum PatchGroup { Patches, Balancing, Texts, Gog, Extensions }

    /// <summary>
    /// Exe: the exe is patched directly. Dll: the exe is packed, and the patches act through the
    /// msvfw32.dll in the game folder. None: no known game exe.
    /// </summary>
    internal enum PatchKind { None, Exe, Dll }
}
