using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace AnstossTrainer.Shared
{
    /// <summary>
    /// Reads and writes the memory of the attached game through kernel32. Addresses are absolute
    /// 32-bit addresses in the game; while detached every read gives null and every write fails.
    /// </summary>
    public partial class ProcessMemory
    {
        private const uint ProcessAllAccess = 0x1F0FFF;
        private const uint MemCommitReserve = 0x3000;
        private const uint PageExecuteReadWrite = 0x40;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint access, bool inherit, int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadProcessMemory(IntPtr process, IntPtr address, [Out] byte[] buffer, IntPtr size, out IntPtr read);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteProcessMemory(IntPtr process, IntPtr address, byte[] buffer, IntPtr size, out IntPtr written);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr VirtualAllocEx(IntPtr process, IntPtr address, IntPtr size, uint type, uint protect);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool VirtualProtectEx(IntPtr process, IntPtr address, IntPtr size, uint newProtect, out uint oldProtect);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FlushInstructionCache(IntPtr process, IntPtr address, IntPtr size);

        /// <summary>Never null; its Process is null while no game is attached.</summary>
        public MemProcess mProc { get; } = new MemProcess();

        internal uint ModuleBase
        {
            get { return (uint)mProc.ModuleBaseAddress.ToInt64(); }
        }

        internal uint ModuleSize
        {
            get { return mProc.ModuleSize; }
        }

        /// <summary>
        /// Opens the process and takes its main module. False when it can't be opened or has
        /// exited meanwhile; the previous attachment is dropped either way.
        /// </summary>
        internal bool Attach(Process process)
        {
            Detach();
            IntPtr handle = OpenProcess(ProcessAllAccess, false, process.Id);
            if (handle == IntPtr.Zero)
            {
                Logger.Warn("OpenProcess für " + process.ProcessName + " fehlgeschlagen: " + Marshal.GetLastWin32Error());
                return false;
            }
            try
            {
                ProcessModule module = process.MainModule;
                mProc.ModuleBaseAddress = module.BaseAddress;
                mProc.ModuleSize = (uint)module.ModuleMemorySize;
                mProc.MainModule = module;
            }
            catch (Exception e) when (e is InvalidOperationException || e is Win32Exception)
            {
                Logger.Warn("Hauptmodul von " + process.ProcessName + " nicht lesbar", e);
                CloseHandle(handle);
                Detach();
                return false;
            }
            mProc.Handle = handle;
            mProc.Process = process;
            return true;
        }

        internal void Detach()
        {
            if (mProc.Handle != IntPtr.Zero)
                CloseHandle(mProc.Handle);
            mProc.Process = null;
            mProc.MainModule = null;
            mProc.Handle = IntPtr.Zero;
            mProc.ModuleBaseAddress = IntPtr.Zero;
            mProc.ModuleSize = 0;
        }

        /// <summary>Exactly length bytes, or null when they can't all be read.</summary>
        internal byte[] ReadBytesAtAddress(uint address, int length)
        {
            if (mProc.Process == null || length < 0)
                return null;
            byte[] buffer = new byte[length];
            IntPtr read;
            if (!ReadProcessMemory(mProc.Handle, new IntPtr(address), buffer, new IntPtr(length), out read) || read.ToInt64() != length)
                return null;
            return buffer;
        }

        internal bool WriteBytesAtAddress(uint address, byte[] bytes)
        {
            if (mProc.Process == null)
                return false;
            IntPtr written;
            return WriteProcessMemory(mProc.Handle, new IntPtr(address), bytes, new IntPtr(bytes.Length), out written)
                && written.ToInt64() == bytes.Length;
        }

        /// <summary>The text up to the first NUL within maxLength bytes; null when unreadable.</summary>
        internal string ReadStringAtAddress(uint address, int maxLength, Encoding encoding)
        {
            byte[] bytes = ReadBytesAtAddress(address, maxLength);
            if (bytes == null)
                return null;
            int end = Array.IndexOf(bytes, (byte)0);
            return encoding.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        // The older scheme names absolute addresses as hex text, with or without "0x".
        internal byte ReadByte(string address)
        {
            byte[] bytes = ReadBytesAtAddress(ParseHex(address), 1);
            return bytes == null ? (byte)0 : bytes[0];
        }

        internal ushort ReadUInt16(string address)
        {
            byte[] bytes = ReadBytesAtAddress(ParseHex(address), 2);
            return bytes == null ? (ushort)0 : BitConverter.ToUInt16(bytes, 0);
        }

        internal void WriteBytes(string address, byte[] bytes)
        {
            WriteBytesAtAddress(ParseHex(address), bytes);
        }

        private static uint ParseHex(string address)
        {
            if (address.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                address = address.Substring(2);
            return uint.Parse(address, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reserves executable memory in the game for injected code; it is never freed. Null when
        /// nothing was obtained.
        /// </summary>
        internal uint? AllocateExecutable(int size)
        {
            if (mProc.Process == null)
                return null;
            IntPtr block = VirtualAllocEx(mProc.Handle, IntPtr.Zero, new IntPtr(size), MemCommitReserve, PageExecuteReadWrite);
            if (block == IntPtr.Zero)
            {
                Logger.Warn("VirtualAllocEx fehlgeschlagen: " + Marshal.GetLastWin32Error());
                return null;
            }
            return (uint)block.ToInt64();
        }

        /// <summary>
        /// Writes into the game's code: unprotects, writes, restores the old protection and
        /// flushes the instruction cache.
        /// </summary>
        internal bool WriteCode(uint address, byte[] code)
        {
            if (mProc.Process == null)
                return false;
            uint oldProtect;
            if (!VirtualProtectEx(mProc.Handle, new IntPtr(address), new IntPtr(code.Length), PageExecuteReadWrite, out oldProtect))
                return false;
            bool written = WriteBytesAtAddress(address, code);
            uint ignored;
            VirtualProtectEx(mProc.Handle, new IntPtr(address), new IntPtr(code.Length), oldProtect, out ignored);
            FlushInstructionCache(mProc.Handle, new IntPtr(address), new IntPtr(code.Length));
            return written;
        }
    }
}
