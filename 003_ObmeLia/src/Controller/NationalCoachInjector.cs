using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using AnstossTrainer.Shared;

using ObmeLia.Model;
using static ObmeLia.Model.PlayerEnums;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Has the running game hand the national teams chosen for the mitspieler to them.
    ///
    /// The call to the game's offer generation is redirected once to a stub in its own memory. For every
    /// pending slot the stub lets the mitspieler leave his job, takes the requested national team, runs
    /// the candidate update and writes salary and bonus into the coach record; then it continues with
    /// the original function.
    /// </summary>
    public sealed class NationalCoachInjector
    {
        /// <summary>
        /// The injector is tied to one process. Nothing is installed until the first Request.
        /// </summary>
        readonly ProcessMemory memory;
        readonly FixedAddresses fixedAddresses;
        readonly FixedAddresses.NationalCoachCode code;

        // The stub's memory.
        internal const int ContinueOffset = 0x08;           // the original function it forwards to
        /// <summary>
        /// Slot 1 is at 0x10 and slot 4 at 0x58. The last slot ends at 0x70, below the code at 128.
        /// </summary>
        internal const int SlotsOffset = 0x10;              // one slot per mitspieler: flag, country, salary, bonus, salary address
        /// <summary>
        /// 24 bytes per slot, of which the five 4-byte fields use 20.
        /// </summary>
        internal const int SlotSize = 24;
        internal const int FlagOffset = 0;
        internal const int CountryOffset = 4;
        internal const int SalaryOffset = 8;
        internal const int BonusOffset = 12;
        internal const int SalaryAddressOffset = 16;        // where the salary sits in the coach record
        internal const int CodeOffset = 128;
        internal const int StubSize = 512;

        public NationalCoachInjector(ProcessMemory memory)
        {
            this.memory = memory;
            fixedAddresses = FixedAddresses.For(memory);
            code = fixedAddresses?.NationalCoach;
        }

        /// <summary>
        /// False when no call-site layout is known for this game, and then every request is
        /// refused.
        /// </summary>
        public bool IsSupported => code != null;

        // The signature at the front of the stub's memory - shared by the stub's assembly and decoding it back.
        internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("A2GNAT01");

        uint CallSite => memory.ModuleBase + code.CallSite;
        uint ContinueFunction => memory.ModuleBase + code.Continue;

        /// <summary>
        /// Ids start at 1, so mitspieler 3 has its slot at 0x10 + 2 * 24 = 0x40.
        /// </summary>
        static uint SlotOffset(int mitspielerId) => (uint)(SlotsOffset + (mitspielerId - 1) * SlotSize);

        //--------------------------------------------
        public bool Request(int mitspielerId, Country country, int salary, int bonus)
        {
            // Only mitspieler ids 1..4 have slots.
            if (!IsSupported || mitspielerId < 1 || mitspielerId > Coach.MaxTrainers)
                return false;
            uint? stub = EnsureInstalled();
            if (!stub.HasValue)
                return false;
            // The address of the national salary in the mitspieler's coach record.
            uint salaryAddress = fixedAddresses.Runtime(memory, Settings.CoachRecordTableOffset)
                + (uint)mitspielerId * Settings.CoachRecordStride + Settings.CoachRecordNationalSalaryOffset;
            uint slot = stub.Value + SlotOffset(mitspielerId);
            // The four fields lie back to back from CountryOffset to SalaryAddressOffset. The
            // country is zero-extended to 4 bytes.
            uint[] fields = { (byte)country, (uint)salary, (uint)bonus, salaryAddress };
            memory.WriteBytesAtAddress(slot + CountryOffset, fields.SelectMany(BitConverter.GetBytes).ToArray());
            // The flag is written after the fields, so the stub only sees a pending slot whose
            // fields are complete.
            memory.WriteBytesAtAddress(slot, BitConverter.GetBytes(1));
            Logger.Debug($"NationalCoachInjector: Mitspieler {mitspielerId} -> national team {country} at the next daily processing (stub 0x{stub.Value:X}).");
            return true;
        }

        // The national team the stub will inject for a mitspieler - or null if none is pending.
        public Country? PendingCountry(int mitspielerId)
        {
            uint? stub = FindInstalledStub();
            if (!stub.HasValue || mitspielerId < 1 || mitspielerId > Coach.MaxTrainers)
                return null;
            byte[] slot = memory.ReadBytesAtAddress(stub.Value + SlotOffset(mitspielerId), 8);
            // The stub only tests the flag's first byte, and only the country's low byte is
            // returned.
            return slot != null && slot[FlagOffset] != 0 ? (Country?)(byte)BitConverter.ToUInt32(slot, CountryOffset) : null;
        }

        // The original function an installed stub forwards to - null if there is no stub.
        internal static uint? ContinueOf(ProcessMemory memory, uint codeAddress)
        {
            // The call target is the code, which lies CodeOffset bytes after the start of the
            // stub.
            uint start = codeAddress - CodeOffset;
            // 12 bytes cover the 8-byte signature and the 4-byte continue address.
            byte[] header = memory.ReadBytesAtAddress(start, 12);
            if (header == null || !header.Take(Signature.Length).SequenceEqual(Signature))
                return null;
            return BitConverter.ToUInt32(header, ContinueOffset);
        }

        /// <summary>
        /// Installs the stub on first use and redirects the call - every later use only writes the
        /// selection. Returns the stub, or null if it cannot be installed.
        /// </summary>
        internal uint? EnsureInstalled()
        {
            uint? target = ReadCallTarget();
            if (!target.HasValue)
                return null;
            // A call aimed elsewhere is reused only if it carries the signature. Any other target
            // leaves everything untouched and returns null.
            if (target.Value != ContinueFunction)
                return ContinueOf(memory, target.Value).HasValue ? target.Value - CodeOffset : (uint?)null;

            // The stub is fully written before the call is redirected, so the call never reaches
            // empty memory.
            uint? stubAddress = memory.AllocateExecutable(StubSize);
            if (!stubAddress.HasValue)
                return null;
            memory.WriteBytesAtAddress(stubAddress.Value, BuildStub(stubAddress.Value, ContinueFunction,
                memory.ModuleBase + code.Leave, memory.ModuleBase + code.Take, memory.ModuleBase + code.Candidates));

            // The call's displacement is relative to the address right after the call.
            int displacement = (int)stubAddress.Value + CodeOffset - ((int)CallSite + 5);
            // Only the 4 displacement bytes after the E8 opcode are rewritten.
            if (!memory.WriteCode(CallSite + 1, BitConverter.GetBytes(displacement)))
                return null;
            Logger.Debug($"NationalCoachInjector: redirected the offer generation at 0x{CallSite:X} to a stub at 0x{stubAddress.Value:X}.");
            return stubAddress.Value;
        }

        // The stub already installed, found through the redirected call.
        uint? FindInstalledStub()
        {
            uint? target = ReadCallTarget();
            if (!target.HasValue || ContinueOf(memory, target.Value) == null)
                return null;
            return target.Value - CodeOffset;
        }

        uint? ReadCallTarget()
        {
            if (!IsSupported)
                return null;
            byte[] call = memory.ReadBytesAtAddress(CallSite, 5);
            // 0xE8 is the x86 near call with a 32-bit relative displacement.
            if (call == null || call[0] != 0xE8)
                return null;
            // The target is the end of the 5-byte call plus the signed displacement, wrapping to
            // 32 bits.
            return (uint)((long)(CallSite + 5) + BitConverter.ToInt32(call, 1));
        }

        /// <summary>
        /// 32-bit code. For every mitspieler with a pending slot: clear the flag, call leave for him, and
        /// if a country is set call take and candidates; then copy salary and bonus into the coach record.
        /// Finally it jumps on to the original function.
        /// </summary>
        internal static byte[] BuildStub(uint stubBase, uint continueTo, uint leave, uint take, uint candidates)
        {
            // Layout: signature at 0, continue address at 8, slots from 0x10, code from 128.
            byte[] stub = new byte[StubSize];
            Array.Copy(Signature, stub, Signature.Length);
            BitConverter.GetBytes(continueTo).CopyTo(stub, ContinueOffset);

            var code = new List<byte>();
            // Slot addresses are built into the code as absolute values, so the stub only works at
            // stubBase.
            for (int mitspielerId = 1; mitspielerId <= Coach.MaxTrainers; mitspielerId++)
            {
                uint slot = stubBase + SlotOffset(mitspielerId);
                byte[] id = BitConverter.GetBytes(mitspielerId);

                // Nothing pending for this mitspieler - skip his slot.
                code.AddRange(Join(new byte[] { 0x80, 0x3D }, BitConverter.GetBytes(slot + FlagOffset), new byte[] { 0x00 }));
                                                                                                             // cmp byte [slot + FlagOffset], 0
                int skipSlot = Jump(code, 0x74);                                                            // je -> next slot

                // The flag is cleared before the calls, so each request runs once.
                code.AddRange(Join(new byte[] { 0xC6, 0x05 }, BitConverter.GetBytes(slot + FlagOffset), new byte[] { 0x00 }));
                                                                                                             // mov byte [slot], 0
                code.AddRange(Join(new byte[] { 0x68 }, id));                                               // push id
                code.AddRange(Join(new byte[] { 0xB8 }, BitConverter.GetBytes(leave), new byte[] { 0xFF, 0xD0, 0x83, 0xC4, 0x04 }));
                                                                                                             // mov eax, leave / call eax / add esp, 4
                code.AddRange(Join(new byte[] { 0xA1 }, BitConverter.GetBytes(slot + CountryOffset), new byte[] { 0x85, 0xC0 }));
                                                                                                             // mov eax, [slot + CountryOffset] / test eax, eax
                int noCountry = Jump(code, 0x74);                                                           // je -> salary

                // For take, the id is the first argument and the country the second.
                code.AddRange(Join(new byte[] { 0x50, 0x68 }, id));                                         // push eax / push id
                code.AddRange(Join(new byte[] { 0xB8 }, BitConverter.GetBytes(take), new byte[] { 0xFF, 0xD0, 0x83, 0xC4, 0x08 }));
                                                                                                             // mov eax, take / call eax / add esp, 8
                code.AddRange(Join(new byte[] { 0xB8 }, BitConverter.GetBytes(candidates), new byte[] { 0xFF, 0xD0 }));
                                                                                                             // mov eax, candidates / call eax
                Land(code, noCountry);

                // The salary goes to the stored address and the bonus to the 4 bytes after it.
                // This also happens when the country is 0.
                code.AddRange(Join(new byte[] { 0x8B, 0x0D }, BitConverter.GetBytes(slot + SalaryAddressOffset)));
                                                                                                             // mov ecx, [slot + SalaryAddressOffset]
                code.AddRange(Join(new byte[] { 0xA1 }, BitConverter.GetBytes(slot + SalaryOffset), new byte[] { 0x89, 0x01 }));
                                                                                                             // mov eax, [slot + SalaryOffset] / mov [ecx], eax
                code.AddRange(Join(new byte[] { 0xA1 }, BitConverter.GetBytes(slot + BonusOffset), new byte[] { 0x89, 0x41, 0x04 }));
                                                                                                             // mov eax, [slot + BonusOffset] / mov [ecx+4], eax
                Land(code, skipSlot);
            }
            // A jump, not a call, so the original function returns straight to the game's caller.
            code.AddRange(Join(new byte[] { 0xA1 }, BitConverter.GetBytes(stubBase + ContinueOffset), new byte[] { 0xFF, 0xE0 }));
                                                                                                             // mov eax, [continue] / jmp eax

            code.CopyTo(stub, CodeOffset);
            return stub;
        }

        static byte[] Join(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        // A forward jump to be filled in once the code it jumps over has been written.
        static int Jump(List<byte> code, byte opcode)
        {
            code.Add(opcode);
            code.Add(0);
            return code.Count - 1;
        }

        /// <summary>
        /// The displacement counts from the byte after it. At index 5 with the code now 20 bytes
        /// long, it is 14. The checked cast throws when the result exceeds 255.
        /// </summary>
        static void Land(List<byte> code, int displacement) => code[displacement] = checked((byte)(code.Count - displacement - 1));
    }
}
