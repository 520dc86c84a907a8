/*
 * Supplies members in the System and System.Net namespaces: an Enum HasFlag extension, a chaining
 * StringBuilder Clear, two- and three-item Tuple classes with Tuple.Create factories, and
 * WebUtility.HtmlDecode, which forwards to System.Web.HttpUtility. The tuples compare items with
 * EqualityComparer<T>.Default and mix their hash codes through Tuple.Combine.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace System
{
    public static class FrameworkExtensions
    {
        /// <summary>
        /// A null flag throws ArgumentNullException, and enums of different types throw
        /// ArgumentException. The result is true when every bit of flag is also set in value, so a
        /// flag of 0 always matches.
        /// </summary>
        public static Boolean HasFlag(this Enum value, Enum flag)
        {
            if (flag == null)
            {
                throw new ArgumentNullException("flag");
            }
            if (value.GetType() != flag.GetType())
            {
                throw new ArgumentException("Enum types differ: " + flag.GetType() + " vs. " + value.GetType(), "flag");
            }

            UInt64 valueBits = Bits(value);
            UInt64 flagBits = Bits(flag);
            return (valueBits & flagBits) == flagBits;
        }

        /// <summary>
        /// Setting Length to 0 empties the builder in place; the same instance is returned so calls
        /// can be chained.
        /// </summary>
        public static StringBuilder Clear(this StringBuilder builder)
        {
            builder.Length = 0;
            return builder;
        }

        /// <summary>
        /// Signed underlying types are sign-extended through Int64 before the cast, so -1 becomes
        /// all ones. Unsigned underlying types are converted straight to UInt64.
        /// </summary>
        private static UInt64 Bits(Enum value)
        {
            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return (UInt64)Convert.ToInt64(value, null);
                default:
                    return Convert.ToUInt64(value, null);
            }
        }
    }

    public static class Tuple
    {
        public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
        {
            return new Tuple<T1, T2>(item1, item2);
        }

        public static Tuple<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3)
        {
            return new Tuple<T1, T2, T3>(item1, item2, item3);
        }

        /// <summary>
        /// Multiplies h1 by 33 through a shift and an add, then XORs in h2: Combine(1, 2) = 33 ^ 2
        /// = 35.
        /// </summary>
        internal static Int32 Combine(Int32 h1, Int32 h2)
        {
            return ((h1 << 5) + h1) ^ h2;
        }
    }

    [Serializable]
    public class Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; }
        public T2 Item2 { get; }

        /// <summary>
        /// Equal only to a non-null object that casts to the same Tuple type and whose items match
        /// pairwise under the default comparers.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Tuple<T1, T2>;
            return other != null
                && EqualityComparer<T1>.Default.Equals(Item1, other.Item1)
                && EqualityComparer<T2>.Default.Equals(Item2, other.Item2);
        }

        public override int GetHashCode()
        {
            return Tuple.Combine(EqualityComparer<T1>.Default.GetHashCode(Item1), EqualityComparer<T2>.Default.GetHashCode(Item2));
        }

        public override string ToString()
        {
            // Null items print as nothing, because string concatenation treats null as an empty
            // string.
            return "(" + Item1 + ", " + Item2 + ")";
        }
    }

    [Serializable]
    public class Tuple<T1, T2, T3>
    {
        public Tuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public T1 Item1 { get; }
        public T2 Item2 { get; }
        public T3 Item3 { get; }

        public override bool Equals(object obj)
        {
            var other = obj as Tuple<T1, T2, T3>;
            return other != null
                && EqualityComparer<T1>.Default.Equals(Item1, other.Item1)
                && EqualityComparer<T2>.Default.Equals(Item2, other.Item2)
                && EqualityComparer<T3>.Default.Equals(Item3, other.Item3);
        }

        public override int GetHashCode()
        {
            // Folds the three item hashes left to right: the first two are combined, then that
            // result is combined with the third.
            return Tuple.Combine(Tuple.Combine(EqualityComparer<T1>.Default.GetHashCode(Item1), EqualityComparer<T2>.Default.GetHashCode(Item2)), EqualityComparer<T3>.Default.GetHashCode(Item3));
        }

        public override string ToString()
        {
            return "(" + Item1 + ", " + Item2 + ", " + Item3 + ")";
        }
    }
}

namespace System.Net
{
    public static class WebUtility
    {
        /// <summary>
        /// Hands the value straight to System.Web.HttpUtility.HtmlDecode and returns its result
        /// unchanged.
        /// </summary>
        public static string HtmlDecode(string value)
        {
            return Web.HttpUtility.HtmlDecode(value);
        }
    }
}
