using System;
using System.Collections.Generic;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Collects the bytes of a small injected routine. Short jumps (rel8, e.g. 74, 75, EB) name a
    /// label that Mark sets before or after them; ToArray fills in their distances.
    /// </summary>
    internal sealed class X86Assembler
    {
        private readonly List<byte> code = new List<byte>();
        private readonly Dictionary<string, int> labels = new Dictionary<string, int>();
        private readonly List<KeyValuePair<int, string>> jumps = new List<KeyValuePair<int, string>>();

        internal void Emit(params byte[] bytes)
        {
            code.AddRange(bytes);
        }

        internal void Dword(uint value)
        {
            code.AddRange(BitConverter.GetBytes(value));
        }

        internal void Jump(byte opcode, string label)
        {
            code.Add(opcode);
            jumps.Add(new KeyValuePair<int, string>(code.Count, label));
            code.Add(0);
        }

        internal void Mark(string label)
        {
            labels.Add(label, code.Count);
        }

        /// <summary>Throws when a label is missing or a jump reaches past 127 bytes.</summary>
        internal byte[] ToArray()
        {
            byte[] bytes = code.ToArray();
            foreach (KeyValuePair<int, string> jump in jumps)
            {
                int target;
                if (!labels.TryGetValue(jump.Value, out target))
                    throw new InvalidOperationException("Sprungmarke fehlt: " + jump.Value);
                // The distance counts from the end of the 2-byte jump.
                int distance = target - (jump.Key + 1);
                if (distance < sbyte.MinValue || distance > sbyte.MaxValue)
                    throw new InvalidOperationException("Sprung zu weit: " + jump.Value);
                bytes[jump.Key] = (byte)(sbyte)distance;
            }
            return bytes;
        }
    }
}
