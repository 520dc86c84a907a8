using System;
using System.Globalization;

namespace ObmeLia.Model
{
    public static class Tools
    {
        /// <summary>
        /// Adds hex texts, each with or without "0x", and gives the sum as "0x" text, e.g.
        /// "0x423690" + "3140" = "0x4267D0".
        /// </summary>
        public static string SumHex(params string[] values)
        {
            uint sum = 0;
            foreach (string value in values)
            {
                string hex = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? value.Substring(2) : value;
                sum += hex.Length == 0 ? 0u : uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return "0x" + sum.ToString("X");
        }

        /// <summary>
        /// True when the first length characters of the two texts differ. The setters write the
        /// new value only then.
        /// </summary>
        public static bool LimitedStringDiffers(string value, string current, int length)
        {
            return !string.Equals(Limit(value, length), Limit(current, length), StringComparison.Ordinal);
        }

        private static string Limit(string value, int length)
        {
            return value != null && value.Length > length ? value.Substring(0, length) : value;
        }
    }
}
