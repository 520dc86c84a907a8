using System;
using System.Text;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Shows the effects of the interview answers: before the game lists the answers, a stub in
    /// front of that call sets the interview context's byte that makes the list show each answer's
    /// effects. Switching off clears the byte as well.
    /// </summary>
    internal sealed class InterviewEffectsDisplay : IDisposable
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

        private readonly ProcessMemory memory;
        private readonly CallHook hook;
        private bool switchedOn;

        internal InterviewEffectsDisplay(ProcessMemory memory)
        {
            this.memory = memory;
            hook = new CallHook(memory, Signature, (a, stub) =>
            {
                a.Emit(0xC6, 0x05); a.Dword(ShowEffectsAddress); a.Emit(0x01);  // mov byte [show effects], 1
            });
        }

        private uint ShowEffectsAddress =>
            FixedAddresses.Original.Runtime(memory, Settings.InterviewContextOffset + ShowEffectsOffset);

        internal bool Enabled
        {
            set
            {
                bool done = memory.Layout.HasOriginalBuildAnchors && hook.Switch(
                    memory.ModuleBase + AnswersCallSiteOffset, memory.ModuleBase + AnswersFunctionOffset, value);
                if (!done && value)
                    Logger.Warn("InterviewEffectsDisplay: Interview-Code nicht gefunden - nichts geändert.");
                if (done && !value)
                    memory.WriteBytesAtAddress(ShowEffectsAddress, new byte[] { 0 });
                switchedOn = value && done;
            }
        }

        /// <summary>Switches the display off again if this display switched it on.</summary>
        public void Dispose()
        {
            if (switchedOn)
                Enabled = false;
        }
    }
}
