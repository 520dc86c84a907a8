using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Shows the effects of the speeches through two hooks of its own: the stub on the speech-list
    /// call sets the byte that has the list show each speech's effect when the dialog's club is
    /// one of the human clubs, and the stub on the release call clears it again, so other clubs'
    /// lists stay as in the game. FixedAddresses finds the game's functions behind both hooks.
    /// </summary>
    internal sealed class SpeechEffectsDisplay : IDisposable
    {
        /// <summary>
        /// Not known from the code: the signatures of the two hook stubs and their slot for the
        /// game's function. The hooks must be built with them.
        /// </summary>
        internal static readonly byte[] ListSignature = Encoding.ASCII.GetBytes("A2GSPL01");
        internal static readonly byte[] ReleaseSignature = Encoding.ASCII.GetBytes("A2GSPR01");
        internal const int FunctionOffset = CallHook.FunctionOffset;

        /// <summary>
        /// Not known from the code: the byte in the runtime data that has the speech list show
        /// each speech's effect. It must match the original build's data (other builds: shifted
        /// like all runtime data).
        /// </summary>
        internal const uint ShowEffectsOffset = 9113616u;

        /// <summary>The list stub's data holds up to this many human clubs, one word each: club id, then country.</summary>
        internal const int MaxClubs = 4;

        private readonly ProcessMemory memory;
        private readonly Func<List<KeyValuePair<PlayerEnums.Country, ushort>>> humanClubs;
        private readonly CallHook list, release;
        private bool switchedOn;

        internal SpeechEffectsDisplay(ProcessMemory memory, Func<List<KeyValuePair<PlayerEnums.Country, ushort>>> humanClubs)
        {
            this.memory = memory;
            this.humanClubs = humanClubs;
            list = new CallHook(memory, ListSignature, (a, stub) =>
            {
                // The lead bytes load ecx right before the list call (this); it is taken as the
                // dialog, whose club's id and country lie side by side. Not known from the code
                // beyond those bytes and Settings.SpeechDialogClubOffset.
                a.Emit(0x8B, 0x81); a.Dword(Settings.SpeechDialogClubOffset);    // mov eax, [ecx + club]
                a.Emit(0x85, 0xC0);                                              // test eax, eax
                a.Jump(0x74, "game");
                a.Emit(0x66, 0x8B, 0x90); a.Dword(Settings.ClubTeamIdOffset);    // mov dx, [eax + id]
                for (int i = 0; i < MaxClubs; i++)
                {
                    a.Emit(0x66, 0x3B, 0x15); a.Dword(stub + CallHook.DataOffset + (uint)(2 * i));  // cmp dx, [club i]
                    a.Jump(0x74, "show");
                }
                a.Jump(0xEB, "game");
                a.Mark("show");
                a.Emit(0xC6, 0x05); a.Dword(ShowEffectsAddress); a.Emit(0x01);  // mov byte [show effects], 1
            });
            release = new CallHook(memory, ReleaseSignature, (a, stub) =>
            {
                a.Emit(0xC6, 0x05); a.Dword(ShowEffectsAddress); a.Emit(0x00);  // mov byte [show effects], 0
            });
        }

        private uint ShowEffectsAddress => FixedAddresses.For(memory).Runtime(memory, ShowEffectsOffset);

        /// <summary>
        /// Switching on (again) installs both hooks where needed and stores the human clubs of
        /// this moment; false when the code is not found or can't be changed.
        /// </summary>
        internal bool SetEnabled(bool enabled)
        {
            FixedAddresses.SpeechListCode code = FixedAddresses.For(memory)?.SpeechList;
            if (code == null)
                return !enabled;
            uint listSite = memory.ModuleBase + code.CallSite;
            uint listFunction = memory.ModuleBase + code.Function;
            uint releaseSite = memory.ModuleBase + code.ReleaseSite;
            uint releaseFunction = memory.ModuleBase + code.ReleaseFunction;
            if (enabled)
            {
                // Both sites are checked before either is changed. The release hook comes first, so
                // a shown list is always cleared again; the clubs are in place before the list
                // stub's flag is set.
                uint? listStub = list.Fits(listSite, listFunction) && release.Fits(releaseSite, releaseFunction)
                    && release.Switch(releaseSite, releaseFunction, true) ? list.EnsureInstalled(listSite, listFunction) : null;
                bool done = listStub != null
                    && memory.WriteBytesAtAddress(listStub.Value + CallHook.DataOffset, ClubWords())
                    && list.Switch(listSite, listFunction, true);
                if (!done)
                {
                    Logger.Warn("SpeechEffectsDisplay: Ansprachen-Code nicht änderbar - nicht eingeschaltet.");
                    release.Switch(releaseSite, releaseFunction, false);
                }
                switchedOn = done;
                return done;
            }
            bool off = list.Switch(listSite, listFunction, false) && release.Switch(releaseSite, releaseFunction, false);
            memory.WriteBytesAtAddress(ShowEffectsAddress, new byte[] { 0 });
            switchedOn = false;
            return off;
        }

        /// <summary>The first MaxClubs human clubs as words (club id, then country); free places stay 0.</summary>
        private byte[] ClubWords()
        {
            byte[] words = new byte[2 * MaxClubs];
            int i = 0;
            foreach (KeyValuePair<PlayerEnums.Country, ushort> club in humanClubs().Take(MaxClubs))
            {
                words[i++] = (byte)club.Value;
                words[i++] = (byte)club.Key;
            }
            return words;
        }

        /// <summary>Switches the display off again if this display switched it on.</summary>
        public void Dispose()
        {
            if (switchedOn)
                SetEnabled(false);
        }

        /// <summary>The game's list function when the call target is this display's hook, else null.</summary>
        internal static uint? ListFunctionOf(ProcessMemory memory, uint target)
        {
            return FunctionOf(memory, target, ListSignature);
        }

        /// <summary>The game's release function when the call target is this display's hook, else null.</summary>
        internal static uint? ReleaseFunctionOf(ProcessMemory memory, uint target)
        {
            return FunctionOf(memory, target, ReleaseSignature);
        }

        private static uint? FunctionOf(ProcessMemory memory, uint target, byte[] signature)
        {
            uint? stub = CallHook.StubAt(memory, signature, target);
            byte[] function = stub == null ? null : memory.ReadBytesAtAddress(stub.Value + FunctionOffset, 4);
            return function != null ? BitConverter.ToUInt32(function, 0) : (uint?)null;
        }
    }
}
