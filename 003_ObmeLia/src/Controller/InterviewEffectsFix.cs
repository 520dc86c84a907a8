using System;
using System.Linq;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller {
    /// <summary>
    /// One stub serves two game calls: the apply call enters at CodeOffset and the morale booking
    /// call enters at MoraleCodeOffset. The signature sits at 0 and the flag at FlagOffset, and
    /// both code parts must stay inside StubSize.
    /// </summary>
    internal sealed class InterviewEffectsFix {
        internal static readonly byte[] Signature =
            System.Text.Encoding.ASCII.GetBytes("A2GINT02");

        internal const int FlagOffset = 8;
        internal const int CodeOffset = 32;
        internal const int MoraleCodeOffset = 192;
        internal const int StubSize = 256;
        internal const uint EngineContextOffset = 284;
        internal const uint EffectsOffset = 20;
        internal const int TeamMoraleCode = 10;
        internal const int FineCode = 12;
        internal const int MoraleCase = 12;
        /// <summary>
        /// The marker fills the top byte of a 32-bit value after masking to 24 bits. For example, a
        /// fine of 500 (0x1F4) becomes 0x400001F4. The morale code tests only that top byte.
        /// </summary>
        internal const uint FineMarker = 0x40000000;

        private readonly ProcessMemory memory;

        internal InterviewEffectsFix(ProcessMemory memory) {
            this.memory = memory;
        }

        private FixedAddresses Addresses {
            get { return FixedAddresses.For(this.memory); }
        }

        internal bool IsSupported {
            get { return this.Addresses != null && this.Addresses.Interview != null; }
        }

        // Steht ein Ersatz-Unterprogramm, und ist die Einzelprüfung eingeschaltet?
        internal bool IsEnabled {
            get {
                uint? stub = this.FindInstalledStub();
                if (stub == null) return false;
                // Only the first flag byte is read, because the stub's cmp compares just that
                // byte. SetEnabled still writes 4 bytes, which stay below CodeOffset.
                int? flag = this.memory.ReadBytesAtAddress(stub.Value + FlagOffset, 1)?[0];
                return (flag ?? 0) > 0;
            }
        }

        internal bool SetEnabled(bool enabled) {
            // Ohne Ersatz-Unterprogramm kann nicht eingeschaltet werden: es wird
            // nur gemeldet. Der Spielstand bleibt unangetastet.
            uint? stub = enabled ? this.EnsureInstalled() : this.FindInstalledStub();
            // Disabling with no stub counts as success, since the game already runs unchanged.
            if (stub == null) return !enabled;
            this.memory.WriteBytesAtAddress(stub.Value + FlagOffset,
                BitConverter.GetBytes((uint)(enabled ? 1 : 0)));
            Logger.Debug($"InterviewEffectsFix: {(enabled ? "on" : "off")} (stub 0x{stub.Value:X}).");
            return true;
        }

        private uint ApplyCallSite =>
            this.memory.ModuleBase + this.Addresses.Interview.ApplyCallSite;
        private uint ApplyFunction =>
            this.memory.ModuleBase + this.Addresses.Interview.ApplyFunction;
        private uint MoraleCallSite =>
            this.memory.ModuleBase + this.Addresses.Interview.MoraleCallSite;
        private uint MoraleFunction =>
            this.memory.ModuleBase + this.Addresses.Interview.MoraleFunction;

        internal uint? EnsureInstalled() {
            uint? apply = this.ReadCallTarget(() => this.ApplyCallSite);
            uint? morale = this.ReadCallTarget(() => this.MoraleCallSite);
            if (apply == null || morale == null) return null;
            // Steht bereits ein Ersatz-Unterprogramm an dieser Aufrufstelle,
            // wird es wiederverwendet.
            if (apply.Value != this.ApplyFunction) return this.StubAt(apply.Value - CodeOffset);
            if (morale.Value != this.MoraleFunction) return null;

            uint? stub = this.memory.AllocateExecutable(StubSize);
            if (stub == null) return null;
            FixedAddresses addresses = this.Addresses;
            uint stubBase = stub.Value;
            byte[] code = BuildStub(stubBase,
                addresses.Runtime(this.memory, Settings.InterviewEngineOffset),
                addresses.Runtime(this.memory, Settings.InterviewContextOffset),
                this.ApplyFunction,
                addresses.Runtime(this.memory, Settings.MoneyFactorOffset),
                this.MoraleFunction);
            // The stub code is written before either call site points at it, so the game never
            // enters an empty block.
            this.memory.WriteBytesAtAddress(stubBase, code);
            // Morale is redirected first because FindInstalledStub looks only at the apply site.
            // If the apply redirect fails, the next EnsureInstalled sees a redirected morale site
            // and returns null.
            if (!this.Redirect(this.MoraleCallSite, stubBase + MoraleCodeOffset)) return null;
            if (!this.Redirect(this.ApplyCallSite, stubBase + CodeOffset)) return null;
            Logger.Debug($"InterviewEffectsFix: redirected 0x{this.ApplyCallSite:X} and "
                + $"0x{this.MoraleCallSite:X} to a stub at 0x{stubBase:X}.");
            return stub;
        }

        // call <target> ist fünf Bytes lang: Ziel = Folgeadresse + Versatz
        // (32-Bit-Versatz, x86-Unterprogrammaufruf).
        private bool Redirect(uint callSite, uint target) {
            // The E8 opcode stays and only the 4 displacement bytes change. For example, a site at
            // 0x401000 with a target of 0x500020 gives rel = 0x500020 - 0x401005 = 0xFF01B. The
            // int cast turns backward targets into negative values.
            int rel = (int)target - (int)(callSite + 5);
            return this.memory.WriteCode(callSite + 1, BitConverter.GetBytes(rel));
        }

        // Welcher Ersatz-Unterprogramm-Block steckt an der Aufrufstelle?
        // Null beim ursprünglichen Ziel und bei fremdem Code.
        private uint? FindInstalledStub() {
            uint? apply = this.ReadCallTarget(() => this.ApplyCallSite);
            if (apply == null || apply.Value == this.ApplyFunction) return null;
            return this.StubAt(apply.Value - CodeOffset);
        }

        // Ziel eines Unterprogrammaufrufs bei der Einsprungadresse (Opcode E8).
        private uint? ReadCallTarget(Func<uint> callSite) {
            if (!this.IsSupported) return null;
            uint site = callSite();
            byte[] call = this.memory.ReadBytesAtAddress(site, 5);
            if (call == null || call[0] != 0xE8) return null;
            // The displacement is signed, and casting the sum back to uint wraps it modulo 2^32.
            return (uint)((long)(site + 5) + BitConverter.ToInt32(call, 1));
        }

        private uint? StubAt(uint stub) {
            byte[] signature = this.memory.ReadBytesAtAddress(stub, Signature.Length);
            if (signature == null || !signature.SequenceEqual(Signature)) return null;
            return stub;
        }

        // Der Ersatz-Unterprogramm-Block. Die Ziele werden als absolute Adressen
        // eingerechnet (mov eax,<ziel>; jmp eax).
        // engine/context: Adressen des Gesprächs-Arbeitsspeichers,
        // apply: das ursprüngliche Anwenden, moneyFactor: der Geld-Vorgabewert,
        // morale: die ursprüngliche Stimmungsbuchung.
        internal static byte[] BuildStub(uint stubBase, uint engine, uint context,
                                         uint apply, uint moneyFactor, uint morale) {
            byte[] code = new byte[StubSize];
            Array.Copy(Signature, code, Signature.Length);
            X86Assembler a = new X86Assembler();
            // Ausgeschaltet: Wirkungen leeren, dann anwenden.
            a.Emit(0x80, 0x3D); a.Dword(stubBase + FlagOffset); a.Emit(0x00);
            a.Jump(0x74, "zero");
            // Gesprächs-Engine und ihr Kontext vorhanden?
            a.Emit(0xA1); a.Dword(engine);
            a.Emit(0x85, 0xC0);
            a.Jump(0x74, "zero");
            // eax becomes the context pointer. The effect pairs are read relative to it, but they
            // are written to the fixed address context + i.
            a.Emit(0x8B, 0x80); a.Dword(EngineContextOffset);
            a.Emit(0x85, 0xC0);
            a.Jump(0x74, "zero");
            // Je Wirkung (Kennung, Wert): eine Geldstrafe (Kennung 12) bekommt die
            // Markierung im Wert, die Mannschaftsstimmung (Kennung 10) wird als
            // Kennung 12 weitergegeben; beide werden in den Kontext geschrieben.
            for (byte i = (byte)EffectsOffset; i < EffectsOffset + 16; i += 8) {
                string store = "store" + i, team = "teamMorale" + i;
                a.Emit(0x8B, 0x48, i);
                a.Emit(0x8B, 0x50, (byte)(i + 4));
                a.Emit(0x83, 0xF9, FineCode);
                a.Jump(0x75, team);
                a.Emit(0x81, 0xE2); a.Dword(0x00FFFFFF);
                a.Emit(0x81, 0xCA); a.Dword(FineMarker);
                a.Jump(0xEB, store);
                a.Mark(team);
                a.Emit(0x83, 0xF9, TeamMoraleCode);
                a.Jump(0x75, store);
                // mov cl changes only the low byte; ecx held 10, so it becomes 12.
                a.Emit(0xB1, FineCode);
                a.Mark(store);
                a.Emit(0x89, 0x0D); a.Dword(context + i);
                a.Emit(0x89, 0x15); a.Dword(context + i + 4);
            }
            a.Jump(0xEB, "done");
            // Alle Abbrüche landen hier: die Wirkungen im Kontext werden geleert.
            a.Mark("zero");
            // xor ecx,ecx, then four zero dwords at context+20, +24, +28 and +32 clear both pairs.
            a.Emit(0x31, 0xC9);
            for (uint off = EffectsOffset; off < EffectsOffset + 16; off += 4) {
                a.Emit(0x89, 0x0D); a.Dword(context + off);
            }
            a.Mark("done");
            // Weiter im ursprünglichen Anwenden (mov eax,<apply>; jmp eax).
            a.Emit(0xB8); a.Dword(apply);
            a.Emit(0xFF, 0xE0);
            a.ToArray().CopyTo(code, CodeOffset);
            // Stimmungsbuchung: eine markierte Geldstrafe wird mit dem Geldfaktor
            // umgerechnet und den sonstigen Kosten des Vereins zugeschlagen,
            // alles andere geht unverändert an die ursprüngliche Buchung.
            X86Assembler m = new X86Assembler();
            // esp+11 is the top byte of the second argument at esp+8, which is where the marker
            // sits.
            m.Emit(0x80, 0x7C, 0x24, 0x0B); m.Emit(0x40); // cmp byte [esp+11], 0x40
            m.Jump(0x75, "morale");                       // keine Geldstrafe
            m.Emit(0x8B, 0x44, 0x24, 0x08);               // Wert vom Stapel
            m.Emit(0x25); m.Dword(0x00FFFFFF);            // Markierung entfernen
            // The fine is scaled in percent and rounded toward zero by idiv. For example, 500 * 80
            // / 100 = 400.
            m.Emit(0x0F, 0xAF, 0x05); m.Dword(moneyFactor); // x Geldfaktor
            m.Emit(0x99);                                 // cdq
            m.Emit(0xB9); m.Dword(100);
            m.Emit(0xF7, 0xF9);                           // idiv ecx
            // The first argument is the club, and the amount is added to its dword at
            // ClubOtherCostsOffset.
            m.Emit(0x8B, 0x54, 0x24, 0x04);              // Verein
            m.Emit(0x85, 0xD2);                           // kein Verein?
            m.Jump(0x74, "return");                       // dann nichts buchen
            m.Emit(0x01, 0x82); m.Dword(Settings.ClubOtherCostsOffset);
            m.Mark("return");
            m.Emit(0xC3);
            m.Mark("morale");                            // unverändert: mov eax,<morale>
            m.Emit(0xB8); m.Dword(morale);               // jmp eax
            m.Emit(0xFF, 0xE0);
            m.ToArray().CopyTo(code, MoraleCodeOffset);
            return code;
        }
    }
}
