/*
 * Identifies the running game build from the PE header of the game module in process memory.
 * Identify reads the link timestamp and `SizeOfImage` through TryReadPeHeader and returns the
 * listed build whose two values both match. When no listed build matches, it scans the whole image
 * for the registry key bytes and, if they are found, returns an unidentified build that carries
 * both header values in its name. Null means the header could not be read, the module is not PE32,
 * or the key is absent.
 */
using System;
using System.Linq;
using System.Text;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Which build of the game is running, derived from the PE header of its module (link date and `SizeOfImage`).
    /// Builds not in the list are accepted when the module contains the game's registry key name.
    /// </summary>
    internal sealed class GameBuild
    {
        public string Name { get; }
        /// <summary>`null` for an unidentified build.</summary>
        public uint? TimeDateStamp { get; }
        public uint? SizeOfImage { get; }
        public bool[] CandidateAddressings { get; }

        /// <summary>
        /// Verlaengerung passes no flags, so it is the only listed build that is unsupported.
        /// </summary>
        public bool IsSupported => CandidateAddressings.Length != 0;
        public bool IsKnown => TimeDateStamp != null;

        GameBuild(string name, uint? timeDateStamp, uint? sizeOfImage, params bool[] candidateAddressings)
        { Name = name; TimeDateStamp = timeDateStamp; SizeOfImage = sizeOfImage; CandidateAddressings = candidateAddressings; }

        /// <summary>
        /// An unidentified build gets TimeDateStamp null, so IsKnown is false and it never equals a
        /// listed build in Identify.
        /// </summary>
        public static GameBuild Unidentified(uint timeDateStamp, uint sizeOfImage) => new GameBuild(
            string.Format("unbekannter Build (TimeDateStamp 0x{0:X8}, SizeOfImage 0x{1:X})", timeDateStamp, sizeOfImage),
            null, null, true, false);

        public static readonly GameBuild Original = new GameBuild("Original (anstoss2.exe 1999)",
            timeDateStamp: 0x377CACB9, sizeOfImage: 0x8B2000, false);

        public static readonly GameBuild Verlaengerung = new GameBuild("Verlängerung (verl.exe)",
            timeDateStamp: 0x377C6FD9, sizeOfImage: 0x87A000);

        /// <summary>GOG release; its PE header carries no link date.</summary>
        public static readonly GameBuild Gog = new GameBuild("GOG (run.exe)",
            timeDateStamp: 0, sizeOfImage: 0x8BD000, true);

        public static readonly GameBuild Cd2007 = new GameBuild("CD 2007 (run.exe)",
            timeDateStamp: 0x35FE228B, sizeOfImage: 0x8BA000, true);

        /// <summary>
        /// Identify returns the first match in this order, but no two entries share both values, so
        /// the order does not change the result.
        /// </summary>
        internal static readonly GameBuild[] Known = { Original, Gog, Cd2007, Verlaengerung };
    }

    internal static class GameBuildDetector
    {
        /// <summary>The game's registry key name, present in the module of every build.</summary>
        internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("SOFTWARE\\ASCARON\\ANSTOSS 2");

        const int ScanChunkSize = 64 * 1024;
        const uint MaxHeaderOffset = 4096;

        const int NtTimeDateStamp = 8;
        const int NtOptionalMagic = 24;
        const int NtSizeOfImage = 80;
        const int NtHeaderReadLength = 88;
        const ushort Pe32Magic = 0x10b;

        public static GameBuild Identify(ProcessMemory memory)
        {
            uint timeDateStamp;
            uint sizeOfImage;
            if (!TryReadPeHeader(memory, out timeDateStamp, out sizeOfImage))
                return null;

            // A lifted `uint?` comparison: a null TimeDateStamp never matches, and the Gog entry's
            // stored 0 matches a header with no link date.
            var known = GameBuild.Known.FirstOrDefault(
                b => b.TimeDateStamp == timeDateStamp && b.SizeOfImage == sizeOfImage);
            if (known != null)
                return known;

            // This scan only runs for headers not in the list, and covers the whole image.
            if (!ContainsSignature(memory, memory.ModuleBase, sizeOfImage))
                return null;
            return GameBuild.Unidentified(timeDateStamp, sizeOfImage);
        }

        internal static bool TryReadPeHeader(ProcessMemory memory, out uint timeDateStamp, out uint sizeOfImage)
        {
            timeDateStamp = 0;
            sizeOfImage = 0;

            var baseAddress = memory.ModuleBase;
            var dosHeader = memory.ReadBytesAtAddress(baseAddress, 64);
            if (dosHeader == null || dosHeader[0] != 'M' || dosHeader[1] != 'Z')
                return false;
            // Relative to the module base.
            var ntOffset = BitConverter.ToUInt32(dosHeader, 0x3C);
            // An offset of 0 or one beyond 4096 bytes is treated as a broken header rather than
            // followed.
            if (ntOffset == 0 || ntOffset > MaxHeaderOffset)
                return false;

            // 88 bytes reach the end of `SizeOfImage`: 4 signature bytes, a 20-byte file header,
            // then the optional header, where `SizeOfImage` sits at 56, i.e. 80 here.
            var ntHeader = memory.ReadBytesAtAddress(baseAddress + ntOffset, NtHeaderReadLength);
            if (ntHeader == null || ntHeader[0] != 'P' || ntHeader[1] != 'E' || ntHeader[2] != 0 || ntHeader[3] != 0)
                return false;
            if (BitConverter.ToUInt16(ntHeader, NtOptionalMagic) != Pe32Magic)
                return false;   // not 32 bit

            timeDateStamp = BitConverter.ToUInt32(ntHeader, NtTimeDateStamp);
            sizeOfImage = BitConverter.ToUInt32(ntHeader, NtSizeOfImage);
            return true;
        }

        internal static bool ContainsSignature(ProcessMemory memory, uint start, uint length)
        {
            // Each read extends 25 bytes (signature length 26 minus one) past its chunk, so a
            // signature crossing a chunk border is still found whole in the earlier read.
            var overlap = Signature.Length - 1;
            for (long offset = 0; offset < length; offset += ScanChunkSize)
            {
                // The last read is cut at the image end. For `SizeOfImage` 0x8B2000 the loop makes
                // 140 reads, and the last one is 0x2000 bytes.
                var readLength = (int)Math.Min(ScanChunkSize + overlap, length - offset);
                var chunk = memory.ReadBytesAtAddress((uint)(start + offset), readLength);
                // A chunk that cannot be read is skipped, not treated as a failure of the whole
                // scan.
                if (chunk != null && IndexOf(chunk, Signature) >= 0)
                    return true;
            }
            return false;
        }

        internal static int IndexOf(byte[] haystack, byte[] needle)
        {
            // A plain forward scan that returns the first match. It returns -1 at once when the
            // needle is longer than the haystack.
            for (int i = 0; i <= haystack.Length - needle.Length; ++i)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j])
                    ++j;
                if (j == needle.Length)
                    return i;
            }
            return -1;
        }
    }
}
