using System.Text;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Shows the effects of the interview answers: before the game lists the answers, a stub in
    /// front of that call sets the interview context's byte that makes the list show each answer's
    /// effects. Switching off clears the byte as well.
    /// </summary>
    internal sealed class InterviewEffectsDisplay : CallHook
    {
        internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("A2GIVD01");

        /// <summary>
        /// Not known from the code: the call that lists the answers of an interview question, the
        /// function it calls (module offsets), and the byte in the interview context
        /// (Settings.InterviewContextOffset) that has the list show the answers' effects. They must
        /// match the original build; the sites of other builds are not known, so the display
        /// works there only.
        /// </summary>
        internal const uint AnswersCallSiteOffset = 1376768u;
        internal const uint AnswersFunctionOffset = 1377024u;
        internal const uint ShowEffectsOffset = 36u;

        internal InterviewEffectsDisplay(ProcessMemory memory)
            : base(memory, Signature, AnswersCallSiteOffset, AnswersFunctionOffset, "Interview", (a, stub) =>
            {
                a.Emit(0xC6, 0x05); a.Dword(ShowEffectsAddress(memory)); a.Emit(0x01);  // mov byte [show effects], 1
            }, () => memory.WriteBytesAtAddress(ShowEffectsAddress(memory), new byte[] { 0 }))
        {
        }

        private static uint ShowEffectsAddress(ProcessMemory memory) =>
            FixedAddresses.Original.Runtime(memory, Settings.InterviewContextOffset + ShowEffectsOffset);
    }
}
