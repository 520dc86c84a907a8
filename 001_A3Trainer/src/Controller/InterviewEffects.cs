using System;
using System.Collections.Generic;
using System.Linq;
using AnstossTrainer.Shared;

namespace A3_Trainer.Controller {
    /// <summary>
    /// Zeigt im Spiel die Wirkung jeder Interviewantwort: der umgeleitete Aufruf kopiert die
    /// Wirkungen in einen signierten Block, Tick schreibt sie in den Antworttext des Spiels.
    /// </summary>
    sealed class InterviewEffects {
        /// <summary>
        /// Stub layout: signature at 0, a counter at 8 that the stub raises per answer, the four
        /// effect dwords of the last answer at 16..31, code at CodeOffset.
        /// </summary>
        internal static readonly byte[] Signature = System.Text.Encoding.ASCII.GetBytes("A3INTV01");
        internal const int CounterOffset = 8;
        internal const int EffectsOffset = 16;
        internal const int CodeOffset = 48;
        internal const int StubSize = 96;
        /// <summary>
        /// What the four effect dwords change, in their order. Not known from the code: the order
        /// must match the game's answer effects.
        /// </summary>
        internal static readonly string[] EffectNames = { "Mannschaft", "Fans", "Vorstand", "Presse" };

        readonly IGameMemory memory;
        readonly IGameCode code;
        /// <summary>The counter value already shown; -1 before the first Tick.</summary>
        int shownCount = -1;

        internal InterviewEffects(IGameMemory memory, IGameCode code) {
            this.memory = memory;
            this.code = code;
        }

        /// <summary>Whether the call site currently leads into the stub.</summary>
        internal bool Enabled { get { return FindInstalledStub() != null; } }

        internal bool SetEnabled(bool on) {
            if (!on) return Restore();
            uint? target = TransferInjector.CallTarget(memory, A3Addresses.InterviewCallSite);
            if (target == null) return false;
            if (target.Value != A3Addresses.InterviewFunction) return TransferInjector.StubAt(memory, target.Value - CodeOffset, Signature) != null;
            uint? stub = code.AllocateExecutable(StubSize);
            // The stub is complete before the call site points at it.
            if (stub == null || !code.WriteCode(stub.Value, BuildStub(stub.Value))) return false;
            shownCount = -1;
            Logger.Debug(string.Format("Interview-Wirkungen: 0x{0:X} auf Stub 0x{1:X} umgeleitet", A3Addresses.InterviewCallSite, stub.Value));
            return Redirect(stub.Value + CodeOffset);
        }

        /// <summary>Puts the original call back; without a game or a stub nothing is written.</summary>
        internal void Reset() {
            Restore();
            shownCount = -1;
        }

        /// <summary>Writes the effects of an answer the game applied since the last Tick into its answer text.</summary>
        internal void Tick() {
            uint? stub = FindInstalledStub();
            byte[] data = stub == null ? null : memory.Read(stub.Value + CounterOffset, EffectsOffset - CounterOffset + EffectNames.Length * 4);
            if (data == null) return;
            int count = BitConverter.ToInt32(data, 0);
            if (count == shownCount) return;
            shownCount = count;
            // The first Tick only notes the counter; an answer given before it is not shown.
            if (count == 0) return;
            string text = "Wirkung: " + string.Join(", ", EffectNames.Select((name, i) =>
                name + " " + BitConverter.ToInt32(data, EffectsOffset - CounterOffset + i * 4).ToString("+0;-0;0")).ToArray());
            byte[] field = new byte[A3Addresses.InterviewTextSize];
            byte[] bytes = System.Text.Encoding.GetEncoding(1252).GetBytes(text);
            Array.Copy(bytes, field, Math.Min(bytes.Length, field.Length - 1));
            memory.Write(A3Addresses.InterviewText, field);
        }

        bool Restore() {
            if (FindInstalledStub() == null) return true;
            Logger.Debug("Interview-Wirkungen: ursprünglicher Aufruf wiederhergestellt");
            return Redirect(A3Addresses.InterviewFunction);
        }

        bool Redirect(uint target) { return TransferInjector.Redirect(code, A3Addresses.InterviewCallSite, target); }

        uint? FindInstalledStub() {
            return TransferInjector.InstalledStub(memory, A3Addresses.InterviewCallSite, A3Addresses.InterviewFunction, Signature, CodeOffset);
        }

        /// <summary>
        /// Copies the four dwords the first argument points at to the stub and counts the answer,
        /// keeping ecx, esi and edi; then on to the game's routine (mov eax, target; jmp eax).
        /// </summary>
        internal static byte[] BuildStub(uint stub) {
            byte[] block = new byte[StubSize];
            Signature.CopyTo(block, 0);
            List<byte> code = new List<byte>();
            void Dword(uint value) { code.AddRange(BitConverter.GetBytes(value)); }
            code.AddRange(new byte[] { 0x51, 0x56, 0x57 });              // push ecx; push esi; push edi
            code.AddRange(new byte[] { 0x8B, 0x74, 0x24, 0x10 });        // mov esi, [esp+16]
            code.AddRange(new byte[] { 0x85, 0xF6, 0x74, 0x12 });        // test esi, esi; jz skip
            code.Add(0xBF); Dword(stub + EffectsOffset);                 // mov edi, effects
            code.Add(0xB9); Dword((uint)EffectNames.Length);             // mov ecx, 4
            code.AddRange(new byte[] { 0xF3, 0xA5 });                    // rep movsd
            code.AddRange(new byte[] { 0xFF, 0x05 }); Dword(stub + CounterOffset); // inc dword [counter]
            code.AddRange(new byte[] { 0x5F, 0x5E, 0x59 });              // skip: pop edi; pop esi; pop ecx
            code.Add(0xB8); Dword(A3Addresses.InterviewFunction);        // mov eax, routine
            code.AddRange(new byte[] { 0xFF, 0xE0 });                    // jmp eax
            code.CopyTo(block, CodeOffset);
            return block;
        }
    }
}
