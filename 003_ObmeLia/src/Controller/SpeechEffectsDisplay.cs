using System;
using System.Linq;
using System.Text;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Shows the effects of the speeches through two hooks of its own: one on the speech-list
    /// call and one on the release call. Only the look-up of the game's functions behind those
    /// hooks is here, which FixedAddresses needs; the display itself belongs to the
    /// Spielmechaniken screen.
    /// </summary>
    internal sealed class SpeechEffectsDisplay
    {
        /// <summary>
        /// Not known from the code: the signatures of the two hook stubs, their slot for the
        /// game's function and where their code starts. The hooks must be built with them.
        /// </summary>
        internal static readonly byte[] ListSignature = Encoding.ASCII.GetBytes("A2GSPL01");
        internal static readonly byte[] ReleaseSignature = Encoding.ASCII.GetBytes("A2GSPR01");
        internal const int FunctionOffset = 12;
        internal const int CodeOffset = 32;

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
            byte[] stub = memory.ReadBytesAtAddress(target - CodeOffset, CodeOffset);
            return stub != null && stub.Take(signature.Length).SequenceEqual(signature)
                ? BitConverter.ToUInt32(stub, FunctionOffset) : (uint?)null;
        }
    }
}
