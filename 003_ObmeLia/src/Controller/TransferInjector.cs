/*
 * Moves a player between clubs inside the running game by placing machine code in the game process
 * and pointing existing call instructions at it. EnsureInstalled finds or allocates one executable
 * stub, writes the market and deadline hooks built by BuildStub, and rewrites the rel32 operand of
 * each known call site, so the game's own thread runs the hooks. Request then fills the stub's
 * argument slots and sets its flag. The market hook performs the move on its next run and writes
 * an outcome, which IsRequestPending and TakeOutcome poll. The stub memory is the only state this
 * class shares with the injected code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using AnstossTrainer.Shared;

using ObmeLia.Model;
using static ObmeLia.Model.PlayerEnums;

namespace ObmeLia.Controller
{
    public sealed class TransferInjector
    {
        /// <summary>
        /// Stub layout: bytes 0-7 hold Signature, followed by the request flag, the outcome word
        /// and nine 4-byte argument slots covering 16-51, so the slots end exactly at
        /// ImmediateActiveOffset. The contract buffer at 56 gets 16 zeroed bytes and ends before
        /// the deadline code at 80. Market code starts at 112 and must fit within StubSize.
        /// </summary>
        internal const int FlagOffset = 8;
        internal const int OutcomeOffset = 12;
        internal const int ArgumentsOffset = 16;
        internal const int ImmediateActiveOffset = 52;
        internal const int ContractOffset = 56;
        internal const int DeadlineCodeOffset = 80;
        internal const int CodeOffset = 112;
        internal const int StubSize = 512;

        /// <summary>
        /// Slot indices into the argument area. A slot's address is stubBase + ArgumentsOffset + 4
        /// * index, so ArgFee (6) sits at stub offset 40. The array built in Request must list its
        /// values in this same order.
        /// </summary>
        internal const int ArgPlayer = 0;
        internal const int ArgOldCountry = 1;
        internal const int ArgOldClub = 2;
        internal const int ArgNewCountry = 3;
        internal const int ArgNewClub = 4;
        internal const int ArgKind = 5;
        internal const int ArgFee = 6;
        internal const int ArgBuyPrice = 7;
        internal const int ArgImmediate = 8;
        private const int ArgumentCount = 9;
        /// <summary>
        /// Byte offset inside the contract buffer that the market hook raises to at least 2 after
        /// BuildContract has filled the buffer.
        /// </summary>
        private const int ContractYearsOffset = 12;

        private readonly ProcessMemory memory;
        private readonly FixedAddresses fixedAddresses;
        private readonly FixedAddresses.TransferCode code;

        /// <summary>
        /// Values go unchanged into the ArgKind slot. The market hook calls Move for 0 and calls
        /// Loan for any other value, passing the kind on as an argument.
        /// </summary>
        public enum Kind : int
        {
            Transfer = 0,
            Loan = 1,
            LoanWithBuyOption = 3
        }

        /// <summary>
        /// Written by the market hook into the outcome word; None means no result is waiting.
        /// NotInClub is stored first and SquadFull once the player is found, so an aborted run
        /// leaves the value of the check that failed.
        /// </summary>
        public enum Outcome : int
        {
            None = 0,
            Done = 1,
            NotInClub = 2,
            SquadFull = 3
        }

        public enum RequestResult : int
        {
            Requested = 0,
            NotSupported = 1,
            NoClub = 2,
            SameClub = 3,
            HookFailed = 4
        }

        /// <summary>
        /// Offsets come from FixedAddresses.For. When it yields null or carries no transfer data,
        /// code stays null, and every public call then reports unsupported or returns null or None.
        /// </summary>
        public TransferInjector(ProcessMemory memory)
        {
            this.memory = memory;
            fixedAddresses = FixedAddresses.For(memory);
            code = fixedAddresses == null ? null : fixedAddresses.Transfer;
        }

        public bool IsSupported
        {
            get { return code != null; }
        }

        /// <summary>
        /// Turns a module-relative offset into an absolute address in the game process; the uint
        /// addition wraps rather than throws.
        /// </summary>
        private uint Module(uint offset)
        {
            return memory.ModuleBase + offset;
        }

        private uint MarketFunction
        {
            get { return Module(code.MarketFunction); }
        }

        private uint DeadlineFunction
        {
            get { return Module(code.DeadlineFunction); }
        }

        /// <summary>
        /// Rejects a player with no club (country 0) and a move to the player's current club before
        /// any game memory is touched, then installs or finds the stub. Fee and buy price are given
        /// in hundreds and scaled by the game's money factor. The buy price is sent only for
        /// LoanWithBuyOption and the immediate flag only for a plain Transfer; otherwise both are
        /// 0. Requested means only that the request is queued; the result arrives later through
        /// TakeOutcome.
        /// </summary>
        public RequestResult Request(Player player, Country country, byte clubId, Kind kind, uint fee, uint buyPrice, bool immediate)
        {
            if (!IsSupported)
            {
                return RequestResult.NotSupported;
            }

            if (player.ClubCountry == (Country)0)
            {
                return RequestResult.NoClub;
            }

            if (player.ClubCountry == country && player.ClubId == clubId)
            {
                return RequestResult.SameClub;
            }

            uint? stub = EnsureInstalled();
            if (stub == null)
            {
                return RequestResult.HookFailed;
            }

            uint factor = ReadMoneyFactor();
            uint[] arguments = new uint[]
            {
                player.NameRecordId,
                (byte)player.ClubCountry,
                player.ClubId,
                (byte)country,
                clubId,
                (uint)kind,
                ToMoney(fee, factor),
                kind == Kind.LoanWithBuyOption ? ToMoney(buyPrice, factor) : 0u,
                (immediate && kind == Kind.Transfer) ? 1u : 0u
            };

            // The flag is cleared first and set last, with the outcome and arguments written in
            // between. The hook checks only the flag, so it never runs on half-written arguments,
            // and an outcome left from an earlier request cannot pass for this one.
            memory.WriteBytesAtAddress(stub.Value + FlagOffset, BitConverter.GetBytes(0u));
            memory.WriteBytesAtAddress(stub.Value + OutcomeOffset, BitConverter.GetBytes(0u));
            memory.WriteBytesAtAddress(stub.Value + ArgumentsOffset, arguments.SelectMany(BitConverter.GetBytes).ToArray());
            memory.WriteBytesAtAddress(stub.Value + FlagOffset, BitConverter.GetBytes(1u));

            Logger.Debug(string.Format("TransferInjector: {0} of player {1} from {2}/{3} to {4}/{5} requested (fee {6}, buy price {7}, immediate {8}, stub 0x{9:X}).", kind, player.NameRecordId, player.ClubCountry, player.ClubId, country, clubId, fee, buyPrice, immediate, stub.Value));
            return RequestResult.Requested;
        }

        /// <summary>
        /// Reads the money factor from a runtime address. If the read fails or the value is zero or
        /// negative, the factor falls back to 100.
        /// </summary>
        private uint ReadMoneyFactor()
        {
            byte[] bytes = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.MoneyFactorOffset), 4);
            int factor = bytes == null ? 0 : BitConverter.ToInt32(bytes, 0);
            return factor <= 0 ? 100 : (uint)factor;
        }

        /// <summary>
        /// Multiplies in 64 bits and clamps to int.MaxValue, so the game always sees a non-negative
        /// Int32. Example: 5000 with factor 100 gives 500000, while 30000000 with factor 100
        /// (3000000000) clamps to 2147483647.
        /// </summary>
        internal static uint ToMoney(uint hundreds, uint factor)
        {
            return (uint)Math.Min((ulong)hundreds * factor, 2147483647UL);
        }

        /// <summary>
        /// A request counts as pending from the moment Request sets the flag until the market hook
        /// clears it after its final outcome write. With no stub installed, nothing can be pending.
        /// </summary>
        public bool IsRequestPending()
        {
            uint? stub = FindInstalledStub();
            if (stub == null)
            {
                return false;
            }

            byte[] flag = memory.ReadBytesAtAddress(stub.Value + FlagOffset, 1);
            return flag != null && flag[0] != 0;
        }

        /// <summary>
        /// Returns None while a request is pending or when no outcome is stored. Otherwise it
        /// clears the outcome word after reading it, so each result is handed out only once.
        /// </summary>
        public Outcome TakeOutcome()
        {
            uint? stub = FindInstalledStub();
            if (stub == null || IsRequestPending())
            {
                return Outcome.None;
            }

            byte[] bytes = memory.ReadBytesAtAddress(stub.Value + OutcomeOffset, 4);
            if (bytes == null || BitConverter.ToUInt32(bytes, 0) == 0)
            {
                return Outcome.None;
            }

            memory.WriteBytesAtAddress(stub.Value + OutcomeOffset, BitConverter.GetBytes(0u));
            return (Outcome)BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Can be called repeatedly. Every market call site and the deadline call site must still
        /// hold an E8 call. Any site that no longer targets the game's own function must point into
        /// a stub carrying Signature at the expected entry offset, and all such stubs must be the
        /// same one; otherwise null is returned and nothing is written. If no site is redirected
        /// yet, a new block is allocated and filled. Only sites still calling the game's function
        /// are then redirected, so a partial install gets completed instead of duplicated.
        /// </summary>
        internal uint? EnsureInstalled()
        {
            if (!IsSupported)
            {
                return null;
            }

            uint[] callSites = code.MarketCallSites.Select(Module).ToArray();
            uint deadlineCallSite = Module(code.DeadlineCallSite);
            uint?[] marketTargets = callSites.Select(ReadCallTarget).ToArray();
            uint? deadlineTarget = ReadCallTarget(deadlineCallSite);
            if (marketTargets.Any((t) => t == null) || deadlineTarget == null)
            {
                return null;
            }

            uint? stub = null;
            // Market call sites enter the stub at CodeOffset, so subtracting it from a redirected
            // target gives the stub base where Signature must sit.
            foreach (uint target in marketTargets.Select((t) => t.Value).Where((t) => t != MarketFunction))
            {
                uint? candidate = StubAt(target - CodeOffset);
                if (candidate == null || (stub != null && stub.Value != candidate.Value))
                {
                    return null;
                }

                stub = candidate;
            }

            if (deadlineTarget.Value != DeadlineFunction)
            {
                uint? candidate = StubAt(deadlineTarget.Value - DeadlineCodeOffset);
                if (candidate == null || (stub != null && stub.Value != candidate.Value))
                {
                    return null;
                }

                stub = candidate;
            }

            // Reached only when no site is redirected yet. The stub image is written in full
            // before any call site points at it, so the game never jumps into an empty block.
            if (stub == null)
            {
                stub = memory.AllocateExecutable(StubSize);
                if (stub == null)
                {
                    return null;
                }

                memory.WriteBytesAtAddress(stub.Value, BuildStub(stub.Value, memory.ModuleBase, code));
            }

            // The deadline site is redirected before the market sites. If a write fails, the sites
            // already redirected stay that way, and the next call detects them and finishes the
            // rest.
            if (deadlineTarget.Value == DeadlineFunction && !Redirect(deadlineCallSite, stub.Value + DeadlineCodeOffset))
            {
                return null;
            }

            for (int site = 0; site < callSites.Length; site++)
            {
                if (marketTargets[site].Value == MarketFunction && !Redirect(callSites[site], stub.Value + CodeOffset))
                {
                    return null;
                }
            }

            Logger.Debug(string.Format("TransferInjector: transfer stub at 0x{0:X}.", stub.Value));
            return stub;
        }

        /// <summary>
        /// Rewrites only the rel32 operand after the E8 opcode. The displacement counts from the
        /// end of the 5-byte call: a call at 0x1000 redirected to 0x2000 gets 0x2000 - 0x1005 =
        /// 0xFFB.
        /// </summary>
        private bool Redirect(uint callSite, uint target)
        {
            int offset = (int)target - (int)(callSite + 5);
            bool written = memory.WriteCode(callSite + 1, BitConverter.GetBytes(offset));
            if (written)
            {
                Logger.Debug(string.Format("TransferInjector: redirected the call at 0x{0:X} to 0x{1:X}.", callSite, target));
            }

            return written;
        }

        /// <summary>
        /// Looks only at the first market call site. EnsureInstalled points every redirected site
        /// at one stub, so this site is enough to find it.
        /// </summary>
        private uint? FindInstalledStub()
        {
            if (!IsSupported)
            {
                return null;
            }

            uint? redirected = ReadCallTarget(Module(code.MarketCallSites[0]));
            return redirected == null || redirected.Value == MarketFunction ? null : StubAt(redirected.Value - CodeOffset);
        }

        /// <summary>
        /// Decodes an x86 E8 call: the target is the address after the 5-byte instruction plus the
        /// signed 32-bit displacement. Any other opcode, or a failed read, gives null.
        /// </summary>
        private uint? ReadCallTarget(uint callSite)
        {
            byte[] bytes = memory.ReadBytesAtAddress(callSite, 5);
            return bytes == null || bytes[0] != 0xE8 ? null : (uint?)(callSite + 5 + BitConverter.ToInt32(bytes, 1));
        }

        /// <summary>
        /// Returns the address only when the bytes there begin with Signature. This is how a
        /// redirected call is told apart from a call that points at anything else.
        /// </summary>
        private uint? StubAt(uint stub)
        {
            byte[] bytes = memory.ReadBytesAtAddress(stub, Signature.Length);
            return bytes != null && bytes.SequenceEqual(Signature) ? (uint?)stub : null;
        }

        internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("A2GXFR01");

        /// <summary>
        /// Absolute addresses of the game routines that the hooks call or jump to.
        /// </summary>
        internal sealed class StubTargets
        {
            public uint Market;
            public uint Deadline;
            public uint FetchPlayer;
            public uint ReleasePlayer;
            public uint FetchClub;
            public uint ReleaseClub;
            public uint BuildContract;
            public uint Move;
            public uint Loan;
        }

        /// <summary>
        /// Adds the module base to every offset in code, then builds the stub image from those
        /// absolute addresses.
        /// </summary>
        internal static byte[] BuildStub(uint stubBase, uint moduleBase, FixedAddresses.TransferCode code)
        {
            return BuildStub(stubBase, new StubTargets()
            {
                Market = moduleBase + code.MarketFunction,
                Deadline = moduleBase + code.DeadlineFunction,
                FetchPlayer = moduleBase + code.FetchPlayer,
                ReleasePlayer = moduleBase + code.ReleasePlayer,
                FetchClub = moduleBase + code.FetchClub,
                ReleaseClub = moduleBase + code.ReleaseClub,
                BuildContract = moduleBase + code.BuildContract,
                Move = moduleBase + code.Move,
                Loan = moduleBase + code.Loan
            });
        }

        /// <summary>
        /// Produces the full StubSize image for a block located at stubBase: the signature, a
        /// zeroed data area, the deadline hook at DeadlineCodeOffset and the market hook at
        /// CodeOffset. Data addresses are embedded in the code as absolute values, so the image
        /// works only at stubBase.
        /// </summary>
        internal static byte[] BuildStub(uint stubBase, StubTargets t)
        {
            uint Arg(int slot)
            {
                return stubBase + ArgumentsOffset + (uint)(slot * 4);
            }

            byte[] stub = new byte[StubSize];
            Array.Copy(Signature, stub, Signature.Length);

            uint flag = stubBase + FlagOffset;
            uint outcome = stubBase + OutcomeOffset;
            uint immediateActive = stubBase + ImmediateActiveOffset;
            uint contract = stubBase + ContractOffset;

            // Deadline hook: compares the byte at immediateActive with 0. While it is nonzero, the
            // call returns 0 in EAX at once (xor eax,eax; ret); otherwise it jumps to the game's
            // deadline routine with registers untouched.
            X86 deadline = new X86();
            deadline.Op(0x80, 0x3D).U32(immediateActive).Op(0);
            deadline.Jcc(0x85, "zero");
            deadline.Op(0xB8).U32(t.Deadline).Op(0xFF, 0xE0);
            deadline.Label("zero").Op(0x31, 0xC0, 0xC3);
            byte[] deadlineCode = deadline.Build();

            // Market hook: it does nothing unless the request flag is set, and it always ends by
            // jumping into the game's own market routine. All registers are saved around the
            // request so that routine sees them unchanged. The flag is cleared only after the last
            // outcome is written, so a poll never takes an interim outcome as the final one.
            X86 market = new X86();
            market.Op(0x80, 0x3D).U32(flag).Op(0);
            market.Jcc(0x84, "done");
            // PUSHAD, then the outcome is set to NotInClub. FetchClub is called with country, club
            // and 0xFFFF on the stack, first for the old club (kept in ESI) and then for the new
            // club (kept in EDI).
            market.Op(0x60);
            market.Op(0xC7, 0x05).U32(outcome).U32((uint)Outcome.NotInClub);
            market.Op(0x68).U32(0xFFFF).Op(0xFF, 0x35).U32(Arg(ArgOldClub)).Op(0xFF, 0x35).U32(Arg(ArgOldCountry));
            market.Call(t.FetchClub, 3).Op(0x89, 0xC6);
            market.Op(0x68).U32(0xFFFF).Op(0xFF, 0x35).U32(Arg(ArgNewClub)).Op(0xFF, 0x35).U32(Arg(ArgNewCountry));
            market.Call(t.FetchClub, 3).Op(0x89, 0xC7);
            // Scans the old club's squad from the last entry down. ECX holds the sign-extended
            // 16-bit count, each entry is a pointer at ClubSquadOffset + 4 * index, and the
            // entry's first 16-bit word is compared with the player id in DX. EBX becomes 1 only
            // on a match; an empty or exhausted list leaves it 0 and jumps to the club release.
            market.Op(0x0F, 0xBF, 0x8E).U32(Settings.ClubSquadCountOffset);
            market.Op(0x8B, 0x15).U32(Arg(ArgPlayer));
            market.Op(0x31, 0xDB);
            market.Label("search");
            market.Op(0x85, 0xC9);
            market.Jcc(0x8E, "searched");
            market.Op(0x49);
            market.Op(0x8B, 0x84, 0x8E).U32(Settings.ClubSquadOffset);
            market.Op(0x66, 0x39, 0x10);
            market.Jcc(0x85, "search");
            market.Op(0x43);
            market.Label("searched");
            market.Op(0x85, 0xDB);
            market.Jcc(0x84, "releaseClubs");
            // Once the player is found, the outcome becomes SquadFull. The move is abandoned when
            // the new club's 16-bit squad count is already at or above ClubSquadCapacity (signed
            // compare).
            market.Op(0xC7, 0x05).U32(outcome).U32((uint)Outcome.SquadFull);
            market.Op(0x66, 0x81, 0xBF).U32(Settings.ClubSquadCountOffset).U16((ushort)Settings.ClubSquadCapacity);
            market.Jcc(0x8D, "releaseClubs");
            // The fetched player goes into EBX. EAX is zeroed so that four stores can clear the
            // 16-byte contract buffer before BuildContract fills it from the new club and the
            // player.
            market.Op(0xFF, 0x35).U32(Arg(ArgPlayer)).Call(t.FetchPlayer, 1).Op(0x89, 0xC3);
            market.Op(0x31, 0xC0);
            for (uint word = 0; word < 16; word += 4)
            {
                market.Op(0xA3).U32(contract + word);
            }

            market.Op(0x57, 0x53, 0x68).U32(contract);
            market.Call(t.BuildContract, 3);
            market.Op(0x80, 0x3D).U32(contract + ContractYearsOffset).Op(2);
            market.Jcc(0x8D, "yearsOk");
            market.Op(0xC6, 0x05).U32(contract + ContractYearsOffset).Op(2);
            market.Label("yearsOk");
            // The immediate argument is copied into immediateActive only for the duration of Move
            // or Loan, which is the window in which the deadline hook short-circuits; it is reset
            // to 0 right after.
            market.Op(0xA1).U32(Arg(ArgImmediate)).Op(0xA3).U32(immediateActive);
            // Kind 0 calls Move with player, new club, old club, fee and contract. Any other kind
            // calls Loan with those five plus buy price and kind. Arguments are pushed last-first
            // and removed by the caller after each call.
            market.Op(0x83, 0x3D).U32(Arg(ArgKind)).Op(0);
            market.Jcc(0x85, "loan");
            market.Op(0x68).U32(contract).Op(0xFF, 0x35).U32(Arg(ArgFee)).Op(0x56, 0x57, 0x53);
            market.Call(t.Move, 5);
            market.Jmp("moved");
            market.Label("loan");
            market.Op(0xFF, 0x35).U32(Arg(ArgKind)).Op(0x68).U32(contract);
            market.Op(0xFF, 0x35).U32(Arg(ArgBuyPrice)).Op(0xFF, 0x35).U32(Arg(ArgFee)).Op(0x56, 0x57, 0x53);
            market.Call(t.Loan, 7);
            market.Label("moved");
            market.Op(0x31, 0xC0).Op(0xA3).U32(immediateActive);
            market.Op(0xC7, 0x05).U32(outcome).U32((uint)Outcome.Done);
            // The player handle is released only on the success path. The club handles taken at
            // the start are released on every path, new club first, before the flag is cleared and
            // POPAD restores the registers.
            market.Op(0x53).Call(t.ReleasePlayer, 1);
            market.Label("releaseClubs");
            market.Op(0x57).Call(t.ReleaseClub, 1);
            market.Op(0x56).Call(t.ReleaseClub, 1);
            market.Op(0xC6, 0x05).U32(flag).Op(0);
            market.Op(0x61);
            market.Label("done");
            market.Op(0xB8).U32(t.Market).Op(0xFF, 0xE0);
            byte[] marketCode = market.Build();

            Array.Copy(deadlineCode, 0, stub, DeadlineCodeOffset, deadlineCode.Length);
            Array.Copy(marketCode, 0, stub, CodeOffset, marketCode.Length);
            return stub;
        }

        /// <summary>
        /// Minimal x86 assembler: bytes are appended in order, labels record byte positions, and
        /// each rel32 jump leaves a 4-byte placeholder that Build patches.
        /// </summary>
        private sealed class X86
        {
            private readonly List<byte> bytes = new List<byte>();
            private readonly Dictionary<string, int> labels = new Dictionary<string, int>();
            private readonly List<KeyValuePair<int, string>> fixups = new List<KeyValuePair<int, string>>();

            public X86 Op(params byte[] op)
            {
                bytes.AddRange(op);
                return this;
            }

            public X86 U32(uint value)
            {
                bytes.AddRange(BitConverter.GetBytes(value));
                return this;
            }

            public X86 U16(ushort value)
            {
                bytes.AddRange(BitConverter.GetBytes(value));
                return this;
            }

            public X86 Label(string name)
            {
                labels[name] = bytes.Count;
                return this;
            }

            public X86 Jcc(byte condition, string label)
            {
                return Op(0x0F, condition).Rel(label);
            }

            public X86 Jmp(string label)
            {
                return Op(0xE9).Rel(label);
            }

            /// <summary>
            /// Emits mov eax,target; call eax; add esp,n*4. Callees are therefore treated as
            /// caller-cleaned, EAX is overwritten, and n*4 must fit in one byte.
            /// </summary>
            public X86 Call(uint target, int arguments)
            {
                return Op(0xB8).U32(target).Op(0xFF, 0xD0, 0x83, 0xC4, (byte)(arguments * 4));
            }

            /// <summary>
            /// Records where the displacement belongs, then writes four zero bytes to hold its
            /// place.
            /// </summary>
            private X86 Rel(string label)
            {
                fixups.Add(new KeyValuePair<int, string>(bytes.Count, label));
                return U32(0);
            }

            /// <summary>
            /// Patches each placeholder with the label position minus the end of the displacement,
            /// which is also the end of the jump instruction, so both forward and backward labels
            /// work. A label that was never defined makes the dictionary lookup throw.
            /// </summary>
            public byte[] Build()
            {
                byte[] built = bytes.ToArray();
                foreach (KeyValuePair<int, string> fixup in fixups)
                {
                    Array.Copy(BitConverter.GetBytes(labels[fixup.Value] - (fixup.Key + 4)), 0, built, fixup.Key, 4);
                }

                return built;
            }
        }
    }
}
