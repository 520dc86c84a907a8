/*
 * Packs and unpacks byte blocks that start with a 4-byte length header followed by either raw
 * bytes or an LZ-style bit stream of literals and back-references. Compress finds earlier matches
 * through hash chains over two-byte prefixes, weighs each match's bit cost against literals, and
 * writes bits through BitWriter. Decompress replays the same bit layout through BitReader. Both
 * sides handle bits least significant first, so the field order and widths in WriteMatch and the
 * decoder loop must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ObmeLia.Controller
{
    internal static class SaveGameCodec
    {
        /// <summary>
        /// MaxDistance 510 is the largest distance the top distance class 7 can hold (low value 2^9
        /// - 3 = 509, plus one). WindowSize must be a power of two above it because Compress
        /// indexes the chain ring with a mask.
        /// </summary>
        private const int MaxDistance = 510, WindowSize = 1024, MinMatch = 2, MaxChain = 96, MaxMatch = 32768;

        public static byte[] Decompress(byte[] packed)
        {
            if (packed == null || packed.Length < 4)
                throw new InvalidDataException("Block ist zu kurz.");

            // A positive header is the unpacked length of a bit-stream block. Zero or a negative
            // value means Raw stored that many bytes uncompressed, so a zero header decodes to an
            // empty array.
            int size = BitConverter.ToInt32(packed, 0);
            if (size <= 0)
            {
                int rawSize = -size;
                if (packed.Length < 4 + rawSize)
                    throw new InvalidDataException("Unkomprimierter Block ist zu kurz.");
                byte[] data = new byte[rawSize];
                Array.Copy(packed, 4, data, 0, rawSize);
                return data;
            }

            byte[] result = new byte[size];
            BitReader reader = new BitReader(packed, 4);
            int write = 0;
            while (write < size)
            {
                // A 0 flag bit is followed by an 8-bit literal; a 1 flag starts a back-reference.
                if (reader.Read(1) == 0)
                {
                    result[write++] = (byte)reader.Read(8);
                    continue;
                }

                int distanceClass = (int)reader.Read(3);
                // Class c gives c+1 offset bits, which are added to 2^(c+1) - 1. For example,
                // class 1 with bits 3 decodes to 3 + 4 - 2 + 1 = 6, matching the encoding in
                // WriteMatch.
                int distance = (int)reader.Read(distanceClass + 1) + (1 << (distanceClass + 1)) - 2 + 1;
                // Length starts at MinMatch and adds groups of 2, 3, 4 and more bits. A group of
                // all ones means another, wider group follows, so bits 11 then 000 give 2 + 3 + 0
                // = 5.
                int length = 2;
                int groupSize = 2;
                while (true)
                {
                    uint part = reader.Read(groupSize);
                    length += (int)part;
                    if (part != (1u << groupSize) - 1u)
                        break;
                    groupSize++;
                }
                // Rejects references before the start of the output or past the declared size, so
                // a corrupt stream throws instead of indexing out of range.
                if (distance > write || length > size - write)
                    throw new InvalidDataException("Ungültiger Rückverweis im Block.");
                // Copying one byte at a time lets a match overlap its own output, so distance 1
                // with length n repeats the last byte n times.
                for (int i = 0; i < length; i++)
                {
                    result[write] = result[write - distance];
                    write++;
                }
            }
            return result;
        }

        public static byte[] Compress(byte[] data)
        {
            // Empty input gives a zero header, which Decompress reads as a raw block of length
            // zero.
            if (data.Length == 0)
                return new byte[4];

            BitWriter writer = new BitWriter(Math.Min(data.Length, 1 << 16));
            // head maps each two-byte prefix to its latest position, with -1 meaning none.
            // previous links each position to the earlier one with the same prefix, in a ring of
            // WindowSize slots.
            int[] head = new int[1 << 16];
            int[] previous = new int[WindowSize];
            for (int i = 0; i < head.Length; i++) head[i] = -1;

            int position = 0;
            while (position < data.Length)
            {
                int bestLength = 0, bestDistance = 0;
                if (position + MinMatch <= data.Length)
                {
                    int candidate = head[Hash(data, position)];
                    int examined = 0;
                    // The walk stops at the first candidate beyond MaxDistance or after MaxChain
                    // steps. Because the ring is larger than MaxDistance, the slots of candidates
                    // still in range have not been overwritten.
                    while (candidate >= 0 && position - candidate <= MaxDistance && examined < MaxChain)
                    {
                        int length = 0;
                        // A match may run past position into bytes it is itself producing, which
                        // the decoder's byte-by-byte copy reproduces.
                        while (length < MaxMatch && position + length < data.Length && data[candidate + length] == data[position + length])
                            length++;
                        if (length > bestLength)
                        {
                            bestLength = length;
                            bestDistance = position - candidate;
                            // Stops early once no longer match is possible.
                            if (length == MaxMatch || position + length == data.Length)
                                break;
                        }
                        candidate = previous[candidate & (WindowSize - 1)];
                        examined++;
                    }
                }

                int advance;
                // A match is used only if its bit cost beats 9 bits per literal byte. For example,
                // distance 6 with length 2 costs 4 + 2 + 2 = 8 bits against 18.
                if (bestLength >= MinMatch && Cost(bestDistance, bestLength) < bestLength * 9)
                {
                    WriteMatch(writer, bestDistance, bestLength);
                    advance = bestLength;
                }
                else
                {
                    writer.Write(0, 1);
                    writer.Write(data[position], 8);
                    advance = 1;
                }

                // Every byte consumed, including those inside a match, is inserted into the chains
                // so later searches can refer to it. Positions with fewer than two bytes left are
                // skipped because Hash reads two.
                for (int end = position + advance; position < end; position++)
                {
                    if (position + MinMatch <= data.Length)
                    {
                        int hash = Hash(data, position);
                        previous[position & (WindowSize - 1)] = head[hash];
                        head[hash] = position;
                    }
                }
            }

            byte[] compressedBits = writer.ToArray();
            // Falls back to a raw block when the bit stream is not smaller than the input.
            if (compressedBits.Length >= data.Length)
                return Raw(data);

            byte[] packed = new byte[4 + compressedBits.Length];
            // The header holds the unpacked length in BitConverter's byte order, the same order
            // Decompress reads it in.
            Array.Copy(BitConverter.GetBytes(data.Length), packed, 4);
            Array.Copy(compressedBits, 0, packed, 4, compressedBits.Length);
            return packed;
        }

        public static byte[] Raw(byte[] data)
        {
            byte[] packed = new byte[4 + data.Length];
            // The negated length marks the block as uncompressed for Decompress.
            Array.Copy(BitConverter.GetBytes(-data.Length), packed, 4);
            Array.Copy(data, 0, packed, 4, data.Length);
            return packed;
        }

        private static int Hash(byte[] data, int position)
        {
            // Both bytes form the key directly, so every entry in a chain shares its first two
            // bytes with position, and the key always fits head's 65536 slots.
            return data[position] | (data[position + 1] << 8);
        }

        private static int DistanceClass(int distance)
        {
            // Class c covers distances 2^(c+1) - 1 through 2^(c+2) - 2. For example, distance 6
            // gives low 5, which is not above 5, so its class is 1.
            int low = distance - 1, distanceClass = 0;
            while (low > (1 << (distanceClass + 2)) - 3)
                distanceClass++;
            return distanceClass;
        }

        private static int Cost(int distance, int length)
        {
            // Counts the flag bit, the 3 class bits and the c+1 offset bits, then adds the length
            // groups exactly as WriteMatch emits them.
            int distanceClass = DistanceClass(distance), cost = 4 + distanceClass + 1;
            int low = length - MinMatch, groupSize = 2;
            while (true)
            {
                cost += groupSize;
                int capacity = (1 << groupSize) - 1;
                if (low < capacity)
                    return cost;
                low -= capacity;
                groupSize++;
            }
        }

        private static void WriteMatch(BitWriter writer, int distance, int length)
        {
            int distanceClass = DistanceClass(distance);
            writer.Write(1, 1);
            writer.Write((uint)distanceClass, 3);
            // Subtracting the class base leaves a value that fits in c+1 bits; distance 6 in class
            // 1 is written as 5 - 2 = 3.
            writer.Write((uint)(distance - 1) - ((1u << (distanceClass + 1)) - 2u), distanceClass + 1);

            // Each full group is written as all ones, and the remainder goes into the next group,
            // which is one bit wider.
            int low = length - MinMatch, groupSize = 2;
            while (true)
            {
                uint capacity = ((1u << groupSize) - 1u);
                if (low < capacity)
                {
                    writer.Write((uint)low, groupSize);
                    break;
                }
                writer.Write(capacity, groupSize);
                low -= (int)capacity;
                groupSize++;
            }
        }

        /// <summary>
        /// Reads bits from a byte offset onward and throws when a read runs past the end of the
        /// array.
        /// </summary>
        private sealed class BitReader
        {
            private readonly byte[] data;
            private long bit;

            public BitReader(byte[] data, int offset)
            {
                this.data = data;
                this.bit = offset * 8L;
            }

            public uint Read(int count)
            {
                uint result = 0;
                for (int i = 0; i < count; i++)
                {
                    long byteIndex = bit >> 3;
                    if (byteIndex >= data.Length)
                        throw new InvalidDataException("Block endet zu früh.");
                    // Bits are taken from the low end of each byte first and placed at increasing
                    // positions of the result.
                    result |= (uint)((data[byteIndex] >> (int)(bit & 7)) & 1) << i;
                    bit++;
                }
                return result;
            }
        }

        /// <summary>
        /// Collects bits into bytes in the same order BitReader reads them back.
        /// </summary>
        private sealed class BitWriter
        {
            private readonly List<byte> bytes;
            private int current, used;

            public BitWriter(int capacity) { bytes = new List<byte>(capacity); }

            public void Write(uint value, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    // Fills each byte from its low bit upward, the order BitReader reads in.
                    current |= (int)(((value >> i) & 1u) << used);
                    if (++used == 8)
                    {
                        bytes.Add((byte)current);
                        current = 0;
                        used = 0;
                    }
                }
            }

            /// <summary>
            /// Flushes a partial byte with zero high bits, pads to a multiple of four bytes and
            /// appends four more zero bytes. These extra bytes count toward the size that Compress
            /// compares with the input.
            /// </summary>
            public byte[] ToArray()
            {
                if (used > 0)
                    bytes.Add((byte)current);
                while (bytes.Count % 4 != 0)
                    bytes.Add(0);
                for (int i = 0; i < 4; i++)
                    bytes.Add(0);
                return bytes.ToArray();
            }
        }
    }
}
