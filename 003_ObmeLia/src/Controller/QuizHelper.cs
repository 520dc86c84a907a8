using System.Text;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Marks the right answer of a course quiz: before the game shows a question, a stub in front
    /// of that call copies the index of the right answer into the answer the dialog marks.
    /// </summary>
    internal sealed class QuizHelper : CallHook
    {
        internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("A2GQUZ01");

        /// <summary>
        /// Not known from the code: the call that shows a quiz question, the function it calls
        /// (module offsets), and in the runtime data the quiz state with the byte index of the
        /// right answer and of the answer the dialog marks. They must match the original build's
        /// code and data; the sites of other builds are not known, so the helper works there only.
        /// </summary>
        internal const uint QuestionCallSiteOffset = 1376256u;
        internal const uint QuestionFunctionOffset = 1376512u;
        internal const uint QuizStateOffset = 9113600u;
        internal const uint RightAnswerOffset = 0u;
        internal const uint MarkedAnswerOffset = 1u;

        internal QuizHelper(ProcessMemory memory)
            : base(memory, Signature, QuestionCallSiteOffset, QuestionFunctionOffset, "Quiz", (a, stub) =>
            {
                uint state = FixedAddresses.Original.Runtime(memory, QuizStateOffset);
                a.Emit(0xA0); a.Dword(state + RightAnswerOffset);   // mov al, [right answer]
                a.Emit(0xA2); a.Dword(state + MarkedAnswerOffset);  // mov [marked answer], al
            })
        {
        }
    }
}
