using System;
using System.Linq;
using AnstossTrainer.Shared;
using A3_Trainer.Model;

namespace A3_Trainer.Controller {
    /// <summary>
    /// Fordert den Wechsel eines Spielers an: ein signierter Block im Spiel nimmt die Anfrage auf,
    /// und der umgeleitete Aufruf im Tagesabschluss führt sie mit der Wechselroutine des Spiels aus.
    /// </summary>
    sealed class TransferInjector {
        /// <summary>
        /// Stub layout: signature at 0, request flag at 8, outcome at 12, seven dword arguments at
        /// 16..43 (player, old country, old club, new country, new club, fee, immediate), code at
        /// CodeOffset.
        /// </summary>
        internal static readonly byte[] Signature = System.Text.Encoding.ASCII.GetBytes("A3TRANS1");
        internal const int FlagOffset = 8;
        internal const int OutcomeOffset = 12;
        internal const int ArgumentsOffset = 16;
        internal const int CodeOffset = 64;
        internal const int StubSize = 160;
        const int ArgumentCount = 7;

        /// <summary>
        /// What the game's transfer routine returned. Not known from the code: the numbers 1-3
        /// must match what the routine returns.
        /// </summary>
        internal enum Outcome { None = 0, Done = 1, NotInClub = 2, SquadFull = 3 }

        internal enum RequestResult { Requested, NoClub, SameClub, HookFailed }

        readonly IGameMemory memory;
        readonly IGameCode code;
        readonly uint callSite;

        /// <summary>Without a call site, A3Addresses.DayEndCallSite is redirected.</summary>
        internal TransferInjector(IGameMemory memory, IGameCode code, uint? callSite) {
            this.memory = memory;
            this.code = code;
            this.callSite = callSite ?? A3Addresses.DayEndCallSite;
        }

        internal RequestResult Request(int playerIndex, ClubKey from, ClubKey to, int feeDm, bool immediate) {
            // Country 0 means no club.
            if (to.Country == 0) return RequestResult.NoClub;
            if (to.Equals(from)) return RequestResult.SameClub;
            uint? stub = EnsureInstalled();
            if (stub == null) return RequestResult.HookFailed;
            int[] arguments = { playerIndex, from.Country, from.Number, to.Country, to.Number, feeDm, immediate ? 1 : 0 };
            // The flag is cleared first and raised last, so the stub never acts on a half-written
            // request.
            memory.Write(stub.Value + FlagOffset, BitConverter.GetBytes(0));
            memory.Write(stub.Value + OutcomeOffset, BitConverter.GetBytes(0));
            memory.Write(stub.Value + ArgumentsOffset, arguments.SelectMany(BitConverter.GetBytes).ToArray());
            memory.Write(stub.Value + FlagOffset, BitConverter.GetBytes(1));
            Logger.Debug(string.Format("Wechsel von Spieler {0} von {1} nach {2} angefordert (Ablöse {3} DM, Stub 0x{4:X})",
                playerIndex, from, to, feeDm, stub.Value));
            return RequestResult.Requested;
        }

        /// <summary>The player of a request that still waits for the day end, or null.</summary>
        internal int? PendingPlayer() {
            uint? stub = FindInstalledStub();
            byte[] request = stub == null ? null : memory.Read(stub.Value + FlagOffset, ArgumentsOffset - FlagOffset + 4);
            if (request == null || BitConverter.ToInt32(request, 0) == 0) return null;
            return BitConverter.ToInt32(request, ArgumentsOffset - FlagOffset);
        }

        /// <summary>Das Ergebnis des letzten ausgeführten Wechsels, jedes nur einmal.</summary>
        internal Outcome TakeOutcome() {
            uint? stub = FindInstalledStub();
            if (stub == null || PendingPlayer() != null) return Outcome.None;
            byte[] outcome = memory.Read(stub.Value + OutcomeOffset, 4);
            if (outcome == null || BitConverter.ToInt32(outcome, 0) == 0) return Outcome.None;
            memory.Write(stub.Value + OutcomeOffset, BitConverter.GetBytes(0));
            return (Outcome)BitConverter.ToInt32(outcome, 0);
        }

        /// <summary>The installed stub, or a new one with the call site redirected to it.</summary>
        uint? EnsureInstalled() {
            uint? target = CallTarget(memory, callSite);
            if (target == null) return null;
            if (target.Value != A3Addresses.DayEndFunction) return StubAt(memory, target.Value - CodeOffset, Signature);
            uint? stub = code.AllocateExecutable(StubSize);
            if (stub == null) return null;
            // The stub is complete before the call site points at it.
            if (!code.WriteCode(stub.Value, BuildStub(stub.Value))) return null;
            if (!Redirect(code, callSite, stub.Value + CodeOffset)) return null;
            Logger.Debug(string.Format("Tagesabschluss 0x{0:X} auf Stub 0x{1:X} umgeleitet", callSite, stub.Value));
            return stub;
        }

        uint? FindInstalledStub() { return InstalledStub(memory, callSite, A3Addresses.DayEndFunction, Signature, CodeOffset); }

        /// <summary>
        /// The signed stub whose code the call site leads into; null while it calls the game's
        /// function or holds no call. InterviewEffects uses these helpers too.
        /// </summary>
        internal static uint? InstalledStub(IGameMemory memory, uint callSite, uint function, byte[] signature, int codeOffset) {
            uint? target = CallTarget(memory, callSite);
            return target == null || target.Value == function ? null : StubAt(memory, target.Value - (uint)codeOffset, signature);
        }

        /// <summary>Target of the E8 call at the call site; null for anything else.</summary>
        internal static uint? CallTarget(IGameMemory memory, uint callSite) {
            byte[] call = memory.Read(callSite, 5);
            if (call == null || call[0] != 0xE8) return null;
            return (uint)(callSite + 5 + BitConverter.ToInt32(call, 1));
        }

        internal static uint? StubAt(IGameMemory memory, uint stub, byte[] signature) {
            byte[] read = memory.Read(stub, signature.Length);
            return read != null && read.SequenceEqual(signature) ? stub : null;
        }

        /// <summary>Points the E8 call at the call site to the target.</summary>
        internal static bool Redirect(IGameCode code, uint callSite, uint target) {
            int displacement = (int)target - (int)(callSite + 5);
            return code.WriteCode(callSite + 1, BitConverter.GetBytes(displacement));
        }

        /// <summary>
        /// With the flag set: pushad, the arguments pushed last to first, call the game's transfer
        /// routine, store its result as the outcome, clear the flag, popad. Then on to the day-end
        /// routine (mov eax, target; jmp eax).
        /// </summary>
        internal static byte[] BuildStub(uint stub) {
            byte[] block = new byte[StubSize];
            Signature.CopyTo(block, 0);
            var code = new System.Collections.Generic.List<byte>();
            void Dword(uint value) { code.AddRange(BitConverter.GetBytes(value)); }
            code.AddRange(new byte[] { 0x83, 0x3D }); Dword(stub + FlagOffset); code.Add(0x00);  // cmp dword [flag], 0
            int skip = code.Count + 1;
            code.AddRange(new byte[] { 0x74, 0x00 });                                        // je done
            code.Add(0x60);                                                                  // pushad
            for (int i = ArgumentCount - 1; i >= 0; i--) {
                code.AddRange(new byte[] { 0xFF, 0x35 }); Dword(stub + ArgumentsOffset + (uint)(i * 4)); // push [argument]
            }
            code.Add(0xB8); Dword(A3Addresses.TransferFunction);                             // mov eax, transfer
            code.AddRange(new byte[] { 0xFF, 0xD0 });                                        // call eax
            code.AddRange(new byte[] { 0x83, 0xC4, ArgumentCount * 4 });                     // add esp, 28
            code.Add(0xA3); Dword(stub + OutcomeOffset);                                     // mov [outcome], eax
            code.AddRange(new byte[] { 0xC7, 0x05 }); Dword(stub + FlagOffset); Dword(0);    // mov dword [flag], 0
            code.Add(0x61);                                                                  // popad
            code[skip] = (byte)(code.Count - skip - 1);
            code.Add(0xB8); Dword(A3Addresses.DayEndFunction);                               // mov eax, day end
            code.AddRange(new byte[] { 0xFF, 0xE0 });                                        // jmp eax
            code.CopyTo(block, CodeOffset);
            return block;
        }
    }
}
