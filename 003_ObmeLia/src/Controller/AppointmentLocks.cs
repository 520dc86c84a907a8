/*
 * Patches the running game's weekly check by redirecting its entry into an allocated stub, and
 * rewrites the per-club limit bytes in the game's code. EnsureInstalled checks the entry bytes,
 * writes the stub from BuildStub, then overwrites the entry with a jump. FindInstalledStub
 * recovers the stub from that jump and its signature, so all state lives in the patched process.
 * The stub reads its mode byte on every call, so SetWeeklyMode only writes that byte.
 */
using System;
using System.Linq;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller {
    /// <summary>
    /// Hebt die wöchentliche Terminprüfung auf (wahlweise nur für menschliche
    /// Vereine oder für alle) und die feste Grenze je Verein an den bekannten
    /// Codestellen.
    /// </summary>
    internal sealed class AppointmentLocks {
        internal static readonly byte[] Signature =
            System.Text.Encoding.ASCII.GetBytes("A2GTRM01");
        /// <summary>
        /// The index is the mode byte the stub reads: 0 runs the game's check, 1 skips it for clubs
        /// run by humans, 2 skips it for all clubs. The array length also bounds SetWeeklyMode.
        /// </summary>
        internal static readonly string[] WeeklyModeNames =
            { "Wie im Spiel", "Für eigene Vereine aufheben", "Für alle Vereine aufheben" };

        /// <summary>
        /// Stub layout: signature at 0, mode byte at 8, absolute resume address at 12, and machine
        /// code from 32 within the 128 bytes.
        /// </summary>
        internal const int ModeOffset = 8;
        internal const int ContinueOffset = 12;
        internal const int CodeOffset = 32;
        internal const int StubSize = 128;
        internal const byte ClubLimit = 3;
        internal const byte ClubLimitLifted = 127;

        private readonly ProcessMemory memory;

        internal AppointmentLocks(ProcessMemory memory) {
            this.memory = memory;
        }

        /// <summary>
        /// Null when no address set is known for this process or it has no appointment-lock entry.
        /// Function dereferences it, so callers check IsSupported first.
        /// </summary>
        private FixedAddresses.AppointmentLockCode Code =>
            FixedAddresses.For(this.memory)?.AppointmentLock;

        internal bool IsSupported => this.Code != null;

        private uint Function =>
            this.memory.ModuleBase + this.Code.WeeklyFunction;

        internal byte WeeklyMode {
            get {
                uint? stub = this.FindInstalledStub();
                byte[] mode = stub == null ? null
                    : this.memory.ReadBytesAtAddress(stub.Value + ModeOffset, 1);
                return mode == null ? (byte)0 : mode[0];
            }
        }

        /// <summary>
        /// Mode 0 never allocates: with no stub the game already behaves that way, so true is
        /// returned. Other modes install the stub on demand, and it stays in place when later set
        /// back to 0.
        /// </summary>
        internal bool SetWeeklyMode(byte mode) {
            if (mode >= WeeklyModeNames.Length) return false;
            uint? stub = mode == 0 ? this.FindInstalledStub() : this.EnsureInstalled();
            if (stub == null) return mode == 0;
            this.memory.WriteBytesAtAddress(stub.Value + ModeOffset, new[] { mode });
            Logger.Debug($"AppointmentLocks: weekly mode {mode} (stub 0x{stub.Value:X}).");
            return true;
        }

        /// <summary>
        /// Returns an existing stub. Otherwise nothing is written unless the function entry matches
        /// Settings.WeeklyLimitEntry exactly.
        /// </summary>
        internal uint? EnsureInstalled() {
            uint? installed = this.FindInstalledStub();
            if (installed != null) return installed;
            if (!this.IsSupported) return null;
            byte[] original = this.memory.ReadBytesAtAddress(
                this.Function, Settings.WeeklyLimitEntry.Length);
            if (original == null || !original.SequenceEqual(Settings.WeeklyLimitEntry)) {
                Logger.Warn("AppointmentLocks: Wochenprüfung beginnt nicht wie erwartet - nichts geändert.");
                return null;
            }
            uint? stub = this.memory.AllocateExecutable(StubSize);
            if (stub == null) return null;
            this.memory.WriteBytesAtAddress(stub.Value,
                BuildStub(stub.Value, this.Function + (uint)Settings.WeeklyLimitEntry.Length));
            // Six bytes: E9 with an offset relative to the next instruction, then 0x90. With
            // Function 0x401000 and stub 0x500000 the offset is 0x500020 − 0x401005 = 0x0FF01B,
            // landing on the stub's code at offset 32.
            byte[] jump = new byte[] { 0xE9 }
                .Concat(BitConverter.GetBytes((int)stub.Value + CodeOffset - (int)(this.Function + 5)))
                .Concat(new byte[] { 0x90 }).ToArray();
            if (!this.memory.WriteCode(this.Function, jump)) return null;
            Logger.Debug($"AppointmentLocks: weekly check 0x{this.Function:X} redirected to a stub at 0x{stub.Value:X}.");
            return stub;
        }

        /// <summary>
        /// Reverses the jump arithmetic: Function + 5 + offset, minus CodeOffset, gives the stub
        /// base, which counts only if the signature is there. An unpatched entry or a foreign jump
        /// yields null.
        /// </summary>
        private uint? FindInstalledStub() {
            if (!this.IsSupported) return null;
            byte[] entry = this.memory.ReadBytesAtAddress(this.Function, 5);
            if (entry == null || entry[0] != 0xE9) return null;
            uint stub = (uint)((long)(this.Function + 5) + BitConverter.ToInt32(entry, 1)) - CodeOffset;
            byte[] signature = this.memory.ReadBytesAtAddress(stub, Signature.Length);
            return signature != null && signature.SequenceEqual(Signature) ? stub : (uint?)null;
        }

        internal static byte[] BuildStub(uint stubBase, uint resume) {
            byte[] code = new byte[StubSize];
            Array.Copy(Signature, code, Signature.Length);
            BitConverter.GetBytes(resume).CopyTo(code, ContinueOffset);
            X86Assembler a = new X86Assembler();
            a.Emit(0x80, 0x3D); a.Dword(stubBase + ModeOffset); a.Emit(0x00);
            a.Jump(0x74, "game");
            a.Emit(0x80, 0x3D); a.Dword(stubBase + ModeOffset); a.Emit(0x02);
            a.Jump(0x74, "free");
            // Modus 1: aufgehoben nur, wenn der Verein (zweiter Parameter)
            // von einem Menschen geführt wird.
            a.Emit(0x8B, 0x44, 0x24, 0x08);
            // eax holds the second argument. A non-zero human flag in that club skips the check;
            // otherwise control falls through to the game's path.
            a.Emit(0x80, 0xB8); a.Dword(Settings.ClubHumanOffset); a.Emit(0x00);
            a.Jump(0x75, "free");
            a.Mark("game");
            // Replays the entry bytes the jump overwrote, then jumps through the resume address at
            // offset 12 to continue the original function.
            a.Emit(Settings.WeeklyLimitEntry);
            a.Emit(0xFF, 0x25); a.Dword(stubBase + ContinueOffset);
            a.Mark("free");
            // Returns 0 in eax and pops two dword arguments with ret 8, skipping the game's check.
            a.Emit(0x33, 0xC0);
            a.Emit(0xC2, 0x08, 0x00);
            a.ToArray().CopyTo(code, CodeOffset);
            return code;
        }

        internal bool IsClubLimitLifted {
            get {
                byte[] limits = this.ReadClubLimits();
                return limits != null && limits.All(l => l == ClubLimitLifted);
            }
        }

        /// <summary>
        /// Die Grenze je Verein steht als Sofortwert an den Stellen
        /// Code.ClubLimitSites; aufgehoben wird sie, indem jedes dieser Bytes
        /// auf den Zielwert gesetzt wird.
        /// </summary>
        internal bool SetClubLimitLifted(bool lifted) {
            byte[] limits = this.ReadClubLimits();
            // Without valid readings nothing is written: restoring counts as success, lifting
            // fails.
            if (limits == null) return !lifted;
            uint[] sites = this.Code.ClubLimitSites;
            byte want = lifted ? ClubLimitLifted : ClubLimit;
            // Only sites not already at the target are written. The first failed write ends with
            // false.
            for (int i = 0; i < sites.Length; i++)
                if (limits[i] != want
                    && !this.memory.WriteCode(this.memory.ModuleBase + sites[i], new[] { want }))
                    return false;
            Logger.Debug("AppointmentLocks: club limit " + (lifted ? "lifted" : "restored") + ".");
            return true;
        }

        private byte[] ReadClubLimits() {
            var code = this.Code;
            if (code == null) return null;
            // An unreadable site becomes 0, which is neither 3 nor 127, so the whole set is
            // rejected below. A mix of 3 and 127 is accepted.
            byte[] limits = code.ClubLimitSites.Select(s => {
                byte[] b = this.memory.ReadBytesAtAddress(this.memory.ModuleBase + s, 1);
                return b == null ? (byte)0 : b[0];
            }).ToArray();
            if (limits.Any(l => l != ClubLimit && l != ClubLimitLifted)) {
                Logger.Warn("AppointmentLocks: Grenze je Verein nicht wie erwartet - nichts geändert.");
                return null;
            }
            return limits;
        }
    }
}
