/*
 * Wraps the game's match-preparation function so that, after it runs, a 16-bit factor can be
 * written into its first argument for each side. EnsureInstalled checks that every known call site
 * still calls that function, writes the stub built by BuildStub and repoints each call into it.
 * The two factor bytes live in the stub and are read on every call, so SetRule only writes them.
 */
using System;
using System.Linq;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller {
    /// <summary>
    /// Setzt nach der Spielvorbereitung je Seite einen Faktor: für menschliche
    /// Vereine den eigenen Wert, für Computergegner menschlicher Vereine den
    /// Gegner-Wert. Ein Wert von 0 lässt das Spiel unverändert.
    /// </summary>
    internal sealed class OverconfidenceRule {
        internal static readonly byte[] Signature =
            System.Text.Encoding.ASCII.GetBytes("A2GOVC01");
        /// <summary>
        /// RuleNames is shifted by one against Factors: index 0 means value 0, and indexes 1 to 4
        /// map to 100, 90, 80 and 70.
        /// </summary>
        internal static readonly byte[] Factors = { 100, 90, 80, 70 };
        internal static readonly string[] FactorNames = { "Keine", "−10 %", "−20 %", "−30 %" };
        internal static readonly string[] RuleNames =
            new[] { "Wie im Spiel" }.Concat(FactorNames).ToArray();

        /// <summary>
        /// Out-of-range indexes give 0. RuleValue(3) is 80, and RuleIndex(80) is 2 + 1 = 3.
        /// RuleIndex(0) is −1 + 1 = 0.
        /// </summary>
        internal static byte RuleValue(int index) =>
            index >= 1 && index <= Factors.Length ? Factors[index - 1] : (byte)0;
        internal static int RuleIndex(byte factor) => Array.IndexOf(Factors, factor) + 1;

        /// <summary>
        /// The stub holds the own factor at 8, the opponents' factor at 9, the game's function at 12
        /// and its code from 32.
        /// </summary>
        internal const int OwnOffset = 8;
        internal const int OpponentOffset = 9;
        internal const int FunctionOffset = 12;
        internal const int CodeOffset = 32;
        internal const int StubSize = 256;
        internal const uint HomeFactorOffset = 112;
        internal const uint AwayFactorOffset = 344;

        private readonly ProcessMemory memory;

        internal OverconfidenceRule(ProcessMemory memory) {
            this.memory = memory;
        }

        private FixedAddresses Addresses =>
            FixedAddresses.For(this.memory);

        internal bool IsSupported => this.Addresses?.MatchInit != null;

        private uint Function =>
            this.memory.ModuleBase + this.Addresses.MatchInit.Function;

        /// <summary>
        /// Both factors at zero is neutral and never installs a stub. Any non-zero value installs
        /// on demand, and both bytes are written together at offsets 8 and 9.
        /// </summary>
        internal bool SetRule(byte own, byte opponent) {
            if (!Valid(own) || !Valid(opponent)) return false;
            bool nonNeutral = own != 0 || opponent != 0;
            uint? stub = nonNeutral ? this.EnsureInstalled() : this.FindInstalledStub();
            if (stub == null) return !nonNeutral;
            this.memory.WriteBytesAtAddress(stub.Value + OwnOffset,
                new[] { own, opponent });
            Logger.Debug($"OverconfidenceRule: own {own}, opponents {opponent} (stub 0x{stub.Value:X}).");
            return true;
        }

        /// <summary>
        /// Accepts 0 or 70 to 100, so 75 passes here although RuleIndex maps it to 0.
        /// </summary>
        private static bool Valid(byte factor) =>
            factor == 0 || (factor >= 70 && factor <= 100);

        internal void ReadRule(out byte own, out byte opponent) {
            uint? stub = this.FindInstalledStub();
            byte[] current = stub == null ? null
                : this.memory.ReadBytesAtAddress(stub.Value + OwnOffset, 2);
            own = current == null ? (byte)0 : current[0];
            opponent = current == null ? (byte)0 : current[1];
        }

        internal uint? EnsureInstalled() {
            uint? installed = this.FindInstalledStub();
            if (installed != null) return installed;
            if (!this.IsSupported) return null;
            uint[] callSites = this.Addresses.MatchInit.CallSites
                .Select(s => this.memory.ModuleBase + s).ToArray();
            // Each site must be an E8 call to the game's function. A null target compares unequal,
            // so an unreadable or foreign site stops installation before allocating.
            if (callSites.Any(s => {
                    uint? target = this.ReadCallTarget(s);
                    return !(target == this.Function);
                })) return null;
            uint? stub = this.memory.AllocateExecutable(StubSize);
            if (stub == null) return null;
            this.memory.WriteBytesAtAddress(stub.Value, BuildStub(stub.Value, this.Function));
            // Rewrites only the offset after each E8, relative to site + 5, so every call lands on
            // the stub's code at offset 32.
            foreach (uint site in callSites)
                if (!this.memory.WriteCode(site + 1,
                        BitConverter.GetBytes((int)stub.Value + CodeOffset - (int)(site + 5))))
                    return null;
            Logger.Debug($"OverconfidenceRule: redirected {string.Join(", ", callSites.Select(s => $"0x{s:X}").ToArray())} to a stub at 0x{stub.Value:X}.");
            return stub;
        }

        private uint? FindInstalledStub() {
            if (!this.IsSupported) return null;
            uint? target = this.ReadCallTarget(this.memory.ModuleBase + this.Addresses.MatchInit.CallSites[0]);
            if (target == null || target == this.Function) return null;
            uint stub = target.Value - CodeOffset;
            byte[] signature = this.memory.ReadBytesAtAddress(stub, Signature.Length);
            return signature != null && signature.SequenceEqual(Signature) ? stub : (uint?)null;
        }

        private uint? ReadCallTarget(uint site) {
            byte[] call = this.memory.ReadBytesAtAddress(site, 5);
            // Site 0x401000 with offset 0x100 gives 0x401105. The long sum handles negative
            // offsets.
            return call == null || call[0] != 0xE8 ? null
                : (uint?)((long)(site + 5) + BitConverter.ToInt32(call, 1));
        }

        internal static byte[] BuildStub(uint stubBase, uint function) {
            byte[] code = new byte[StubSize];
            Array.Copy(Signature, code, Signature.Length);
            BitConverter.GetBytes(function).CopyTo(code, FunctionOffset);
            X86Assembler a = new X86Assembler();
            // Each push moves esp by 4, so pushing [esp+12] three times copies the caller's three
            // arguments in order. The indirect call then runs the game's function, and add esp,12
            // drops the copies.
            for (int i = 0; i < 3; i++) a.Emit(0xFF, 0x74, 0x24, 0x0C);
            a.Emit(0xFF, 0x15); a.Dword(stubBase + FunctionOffset);
            a.Emit(0x83, 0xC4, 0x0C);
            // Home treats the second argument as the club and the third as its opponent; away
            // swaps them.
            Team(a, stubBase, "home", 0x08, 0x0C, HomeFactorOffset);
            Team(a, stubBase, "away", 0x0C, 0x08, AwayFactorOffset);
            a.Emit(0xC3);
            a.ToArray().CopyTo(code, CodeOffset);
            return code;
        }

        private static void Team(X86Assembler a, uint stubBase, string name,
                                 byte club, byte opponent, uint factor) {
            string own = name + "Own", set = name + "Set", done = name + "Done";
            uint human = Settings.ClubHumanOffset;
            // A human club takes the own factor. Otherwise the opponent factor applies only if the
            // opponent is human; with neither human, nothing is written.
            a.Emit(0x8B, 0x44, 0x24, club); a.Emit(0x80, 0xB8); a.Dword(human); a.Emit(0x00);
            a.Jump(0x75, own);
            a.Emit(0x8B, 0x44, 0x24, opponent); a.Emit(0x80, 0xB8); a.Dword(human); a.Emit(0x00);
            a.Jump(0x74, done);
            a.Emit(0x0F, 0xB6, 0x05); a.Dword(stubBase + OpponentOffset);
            a.Jump(0xEB, set);
            a.Mark(own);
            a.Emit(0x0F, 0xB6, 0x05); a.Dword(stubBase + OwnOffset);
            a.Mark(set);
            // A factor of 0 skips the write and leaves the game's value.
            a.Emit(0x85, 0xC0);
            a.Jump(0x74, done);
            // ecx is the first argument; the factor's low 16 bits go to ecx plus the side's
            // offset.
            a.Emit(0x8B, 0x4C, 0x24, 0x04);
            a.Emit(0x66, 0x89, 0x81); a.Dword(factor);
            a.Mark(done);
        }
    }
}
