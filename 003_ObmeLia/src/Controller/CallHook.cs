using System;
using System.Linq;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// A stub in front of one near call of the game. The call's displacement is redirected to the
    /// stub's code, which runs its own part only while the flag is set and then jumps on to the
    /// game's function with the stack as the game left it; eax and edx may be changed. The stub
    /// stays in memory and is found again by its signature 32 bytes before the call target;
    /// switching off clears the flag.
    /// Layout: signature 0-7, flag at 8, the game's function at 12, data from 16, code at 32.
    /// </summary>
    internal class CallHook : IDisposable
    {
        internal const int FlagOffset = 8;
        internal const int FunctionOffset = 12;
        internal const int DataOffset = 16;
        internal const int CodeOffset = 32;
        internal const int StubSize = 128;

        private readonly ProcessMemory memory;
        private readonly byte[] signature;
        private readonly Action<X86Assembler, uint> part;
        private readonly uint siteOffset, functionOffset;
        private readonly string codeName;
        private readonly Action off;
        private bool switchedOn;

        /// <summary>
        /// part emits the code that runs while the flag is set, given the stub's address; it may
        /// jump to "game".
        /// </summary>
        internal CallHook(ProcessMemory memory, byte[] signature, Action<X86Assembler, uint> part)
        {
            this.memory = memory;
            this.signature = signature;
            this.part = part;
        }

        /// <summary>
        /// A hook on a call site known in the original build only (module offsets of the call and
        /// the game's function), switched through Enabled; codeName names the game's code in the
        /// warning, off runs after a switch-off.
        /// </summary>
        protected CallHook(ProcessMemory memory, byte[] signature, uint siteOffset, uint functionOffset, string codeName,
            Action<X86Assembler, uint> part, Action off = null) : this(memory, signature, part)
        {
            this.siteOffset = siteOffset;
            this.functionOffset = functionOffset;
            this.codeName = codeName;
            this.off = off;
        }

        internal bool Enabled
        {
            set
            {
                bool done = memory.Layout.HasOriginalBuildAnchors && Switch(
                    memory.ModuleBase + siteOffset, memory.ModuleBase + functionOffset, value);
                if (!done && value)
                    Logger.Warn($"{GetType().Name}: {codeName}-Code nicht gefunden - nichts geändert.");
                if (done && !value)
                    off?.Invoke();
                switchedOn = value && done;
            }
        }

        /// <summary>Switches the hook off again if this hook switched it on.</summary>
        public void Dispose()
        {
            if (switchedOn)
                Enabled = false;
        }

        /// <summary>The stub behind the call site, or null when the site calls something else.</summary>
        internal uint? Find(uint callSite)
        {
            uint? target = CallTarget(callSite);
            return target == null ? null : StubAt(memory, signature, target.Value);
        }

        /// <summary>Whether the site calls the game's function or this hook's stub, so switching on can take it.</summary>
        internal bool Fits(uint callSite, uint function)
        {
            return CallTarget(callSite) == function || Find(callSite) != null;
        }

        /// <summary>
        /// The stub behind the call site; a site that still calls the game's function gets a new
        /// one. Null when the site holds no call, calls foreign code or the stub can't be placed.
        /// </summary>
        internal uint? EnsureInstalled(uint callSite, uint function)
        {
            uint? target = CallTarget(callSite);
            if (target == null)
                return null;
            if (target.Value != function)
                return StubAt(memory, signature, target.Value);
            uint? stub = memory.AllocateExecutable(StubSize);
            if (stub == null)
                return null;
            // The stub is complete before the call points at it.
            memory.WriteBytesAtAddress(stub.Value, BuildStub(stub.Value, function));
            int displacement = (int)stub.Value + CodeOffset - (int)(callSite + 5);
            if (!memory.WriteCode(callSite + 1, BitConverter.GetBytes(displacement)))
                return null;
            Logger.Debug($"CallHook {System.Text.Encoding.ASCII.GetString(signature)}: redirected 0x{callSite:X} to a stub at 0x{stub.Value:X}.");
            return stub;
        }

        /// <summary>
        /// Switching on installs the stub where needed and sets its flag; switching off clears the
        /// flag of a stub found there. Fails only when switching on.
        /// </summary>
        internal bool Switch(uint callSite, uint function, bool on)
        {
            uint? stub = on ? EnsureInstalled(callSite, function) : Find(callSite);
            if (stub == null)
                return !on;
            return memory.WriteBytesAtAddress(stub.Value + FlagOffset, BitConverter.GetBytes((uint)(on ? 1 : 0))) || !on;
        }

        internal byte[] BuildStub(uint stubBase, uint function)
        {
            byte[] code = new byte[StubSize];
            Array.Copy(signature, code, signature.Length);
            BitConverter.GetBytes(function).CopyTo(code, FunctionOffset);
            X86Assembler a = new X86Assembler();
            a.Emit(0x80, 0x3D); a.Dword(stubBase + FlagOffset); a.Emit(0x00);  // cmp byte [flag], 0
            a.Jump(0x74, "game");
            part(a, stubBase);
            a.Mark("game");
            a.Emit(0xFF, 0x25); a.Dword(stubBase + FunctionOffset);            // jmp [function]
            a.ToArray().CopyTo(code, CodeOffset);
            return code;
        }

        private uint? CallTarget(uint site)
        {
            byte[] call = memory.ReadBytesAtAddress(site, 5);
            if (call == null || call[0] != 0xE8)
                return null;
            return (uint)((long)(site + 5) + BitConverter.ToInt32(call, 1));
        }

        /// <summary>The stub with the signature whose code the call target is, else null.</summary>
        internal static uint? StubAt(ProcessMemory memory, byte[] signature, uint target)
        {
            byte[] marker = memory.ReadBytesAtAddress(target - CodeOffset, signature.Length);
            return marker != null && marker.SequenceEqual(signature) ? target - CodeOffset : (uint?)null;
        }
    }
}
