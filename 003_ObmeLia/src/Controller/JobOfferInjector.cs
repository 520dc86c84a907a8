using System;
using System.Linq;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Offers a club job to a coach. A small stub is placed in front of the game's offer presentation routine by
    /// redirecting the near call at its call site: when a request is pending, the stub clears the flag, has the game
    /// add the offer with the stored arguments and then jumps on to the presentation. The stub allocates its own
    /// memory; the original code is not overwritten apart from the call displacement.
    /// </summary>
    public sealed class JobOfferInjector
    {
        /// <summary>Set while an offer waits to be added; the stub clears it.</summary>
        internal const int FlagOffset = 8;
        /// <summary>Arguments for the add routine: Mitspieler ID, country, club ID, offer kind; each slot is padded
        /// to an uint.</summary>
        internal const int ArgumentsOffset = 12;
        internal const int CodeOffset = 32;
        internal const int StubSize = 96;

        const uint OfferKind = 3;

        readonly ProcessMemory memory;
        readonly FixedAddresses fixedAddresses;
        readonly FixedAddresses.JobOfferCode code;

        public JobOfferInjector(ProcessMemory memory)
        {
            this.memory = memory;
            fixedAddresses = FixedAddresses.For(memory);
            code = fixedAddresses?.JobOffer;
        }

        public bool IsSupported => code != null;

        uint CallSite => memory.ModuleBase + code.PresentCallSite;
        uint PresentFunction => memory.ModuleBase + code.PresentFunction;

        public RequestResult Request(Coach coach, int mitspielerId, PlayerEnums.Country country, byte clubId)
        {
            if (!IsSupported)
                return RequestResult.NotSupported;
            // A coach without a current country, with a move pending or already at this club gets
            // no offer.
            if (coach.CurrentCountry == 0)
                return RequestResult.NotEmployed;
            if (coach.CountryNextSeason != 0)
                return RequestResult.ChangePending;
            if (coach.CurrentCountry == country && coach.CurrentClubId == clubId)
                return RequestResult.SameClub;

            var stubAddress = EnsureInstalled();
            if (stubAddress == null)
                return RequestResult.HookFailed;

            // The arguments are written before the flag, so the stub never finds the flag set with
            // stale arguments.
            var arguments = new uint[] { (uint)mitspielerId, (byte)country, clubId, OfferKind };
            var argumentBytes = arguments.SelectMany(BitConverter.GetBytes).ToArray();
            memory.WriteBytesAtAddress(stubAddress.Value + ArgumentsOffset, argumentBytes);
            memory.WriteBytesAtAddress(stubAddress.Value + FlagOffset, BitConverter.GetBytes(1u));
            Logger.Debug($"JobOfferInjector: offer requested for Mitspieler {mitspielerId} from {country}/{clubId} (stub 0x{stubAddress.Value:X}).");
            return RequestResult.Requested;
        }

        /// <summary>True while an offer requested earlier has not yet been presented, i.e. while the flag is still set.</summary>
        public bool IsRequestPending()
        {
            var stubAddress = FindInstalledStub();
            if (stubAddress == null)
                return false;
            // Only the low byte of the flag is checked, matching the stub's byte compare.
            var flag = memory.ReadBytesAtAddress(stubAddress.Value + FlagOffset, 1);
            return flag != null && flag[0] != 0;
        }

        /// <summary>The stub: either freshly installed, or found behind the call site. Null when no stub is there
        /// and none could be placed.</summary>
        internal uint? EnsureInstalled()
        {
            var currentTarget = ReadCallTarget();
            if (currentTarget == null)
                return null;
            // Any other target counts as an installed stub only if the marker sits 32 bytes before
            // it. This reuses the stub instead of allocating a second one; without the marker the
            // result is null.
            if (currentTarget.Value != PresentFunction)
                return StubAt(currentTarget.Value);

            var stubAddress = memory.AllocateExecutable(StubSize);
            if (stubAddress == null)
                return null;

            var offerList = fixedAddresses.Runtime(memory, Settings.JobOfferListOffset);
            // The whole stub is written before the call is patched, so the game never enters a
            // half-written stub.
            memory.WriteBytesAtAddress(stubAddress.Value, BuildStub(stubAddress.Value, offerList,
                memory.ModuleBase + code.AddFunction, PresentFunction));
            // The displacement of the five-byte near call is relative to the instruction after it.
            int displacement = (int)stubAddress.Value + CodeOffset - ((int)CallSite + 5);
            if (!memory.WriteCode(CallSite + 1, BitConverter.GetBytes(displacement)))
                return null;
            Logger.Debug($"JobOfferInjector: redirected the offer presentation at 0x{CallSite:X} to a stub at 0x{stubAddress.Value:X}.");
            return stubAddress;
        }

        uint? FindInstalledStub()
        {
            var target = ReadCallTarget();
            return target != null && target.Value != PresentFunction ? StubAt(target.Value) : null;
        }

        /// <summary>Target of the presentation's near call, or `null` when the call site holds no near call.</summary>
        uint? ReadCallTarget()
        {
            if (!IsSupported)
                return null;
            var call = memory.ReadBytesAtAddress(CallSite, 5);
            if (call == null || call[0] != 0xE8)
                return null;
            // The sum is done in long and cut back to uint, so the target wraps like a rel32
            // target in a 32-bit process.
            return (uint)((long)CallSite + 5 + BitConverter.ToInt32(call, 1));
        }

        uint? StubAt(uint codeAddress)
        {
            var stubAddress = codeAddress - CodeOffset;
            var marker = memory.ReadBytesAtAddress(stubAddress, Signature.Length);
            return marker != null && marker.SequenceEqual(Signature) ? stubAddress : (uint?)null;
        }

        internal static readonly byte[] Signature = System.Text.Encoding.ASCII.GetBytes("A2GJOB01");

        /// <summary>
        /// Layout: the marker fills bytes 0-7, the flag sits at 8, four uint arguments fill 12-27,
        /// and the code starts at 32. The code is 59 bytes, so it ends at 91 of 96.
        /// </summary>
        internal static byte[] BuildStub(uint stubBase, uint offerList, uint addOffer, uint presentOffers)
        {
            var stub = new byte[StubSize];
            Array.Copy(Signature, stub, Signature.Length);

            var flag = (BitConverter.GetBytes(stubBase + FlagOffset));
            var arguments = (BitConverter.GetBytes(stubBase + ArgumentsOffset));
            // Points at the fourth argument slot, the offer kind.
            var offers = (BitConverter.GetBytes(stubBase + ArgumentsOffset + 12));
            var code = new[] {
                new byte[] { 0x80, 0x3D }, flag, new byte[] { 0 },               // cmp byte [flag], 0
                new byte[] { 0x74, 0x2B },                                       // jz  present (skips 43 bytes)
                new byte[] { 0xC6, 0x05 }, flag, new byte[] { 0 },                // mov byte [flag], 0
                new byte[] { 0xFF, 0x35 }, offers,                                // push dword [arguments + 12]
                new byte[] { 0xFF, 0x35 }, (BitConverter.GetBytes(stubBase + ArgumentsOffset + 8)),  // push dword [arguments + 8]
                new byte[] { 0xFF, 0x35 }, (BitConverter.GetBytes(stubBase + ArgumentsOffset + 4)),  // push dword [arguments + 4]
                new byte[] { 0xFF, 0x35 }, arguments,                             // push dword [arguments + 0]
                new byte[] { 0xB9 }, BitConverter.GetBytes(offerList),            // mov ecx, offer list
                new byte[] { 0xB8 }, BitConverter.GetBytes(addOffer),             // mov eax, addOffer
                new byte[] { 0xFF, 0xD0 },                                        // call eax
                new byte[] { 0xB8 }, BitConverter.GetBytes(presentOffers),        // mov eax, presentOffers
                new byte[] { 0xFF, 0xE0 }                                         // jmp eax
            }.SelectMany(b => b).ToArray();
            Array.Copy(code, 0, stub, CodeOffset, code.Length);
            return stub;
        }

        public enum RequestResult
        {
            Requested,
            NotSupported,
            NotEmployed,
            ChangePending,
            SameClub,
            HookFailed
        }
    }
}
