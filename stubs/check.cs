// Stands in for the trainers' kernel32/user32 calls and the patch's dwmapi/uxtheme calls, to check
// by hand (check.sh) that build/libwin32.so and the game stand-in (game.c) with sample-minimal.txt
// behave like the Win32 originals. Args: process name, pid.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

static class Check
{
    [DllImport("kernel32.dll")] static extern IntPtr OpenProcess(uint access, bool inherit, int pid);
    [DllImport("kernel32.dll")] static extern bool CloseHandle(IntPtr h);
    [DllImport("kernel32.dll")] static extern bool ReadProcessMemory(IntPtr h, IntPtr addr, byte[] buf, IntPtr size, out IntPtr read);
    [DllImport("kernel32.dll")] static extern bool WriteProcessMemory(IntPtr h, IntPtr addr, byte[] buf, IntPtr size, out IntPtr written);
    [DllImport("kernel32.dll")] static extern IntPtr VirtualAllocEx(IntPtr h, IntPtr addr, IntPtr size, uint type, uint protect);
    [DllImport("kernel32.dll")] static extern bool VirtualProtectEx(IntPtr h, IntPtr addr, IntPtr size, uint protect, out uint old);
    [DllImport("kernel32.dll")] static extern bool FlushInstructionCache(IntPtr h, IntPtr addr, IntPtr size);
    [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr w, IntPtr l);
    [DllImport("dwmapi.dll")] static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);
    [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)] static extern int SetWindowTheme(IntPtr hwnd, string app, string ids);

    static int failed;
    static void Is(bool ok, string what) { if (!ok) { failed++; Console.WriteLine("FAIL " + what); } }
    static IntPtr P(long v) { return new IntPtr(v); }

    static byte[] Read(IntPtr h, long addr, int n)
    {
        var buf = new byte[n];
        IntPtr got;
        return ReadProcessMemory(h, P(addr), buf, P(n), out got) && got.ToInt64() == n ? buf : null;
    }

    static int Main(string[] args)
    {
        int pid = int.Parse(args[1]);
        Process game = Array.Find(Process.GetProcessesByName(args[0]), p => p.Id == pid);
        Is(game != null, "GetProcessesByName finds the stand-in");
        if (game != null) {
            Is(game.MainModule.BaseAddress == P(0x400000), "MainModule.BaseAddress 0x400000");
            Is(game.MainModule.ModuleMemorySize >= 0x10000, "ModuleMemorySize >= image size");
        }
        IntPtr h = OpenProcess(0x1F0FFF, false, pid);
        Is(h != IntPtr.Zero, "OpenProcess");
        Is(OpenProcess(0x1F0FFF, false, 0x7FFFFE) == IntPtr.Zero, "OpenProcess of a missing pid");
        byte[] mz = Read(h, 0x400000, 2), lfanew = Read(h, 0x40003C, 4);
        Is(mz != null && mz[0] == 'M' && mz[1] == 'Z', "MZ");
        Is(lfanew != null && BitConverter.ToInt32(lfanew, 0) == 0x80, "e_lfanew");
        byte[] pe = Read(h, 0x400080, 4);
        Is(pe != null && Encoding.ASCII.GetString(pe) == "PE\0\0", "PE signature");
        byte[] text = Read(h, 0x400120, 12);
        Is(text != null && Encoding.GetEncoding("iso-8859-1").GetString(text) == "Müller Köln\0", "Latin-1 string");
        byte[] nums = Read(h, 0x400100, 16);
        Is(nums != null && nums[3] == 255 && BitConverter.ToInt16(nums, 4) == -2 &&
           BitConverter.ToInt32(nums, 12) == 305419896, "numbers");
        Is(Read(h, 0x50000000, 4) == null, "reading unmapped memory fails");

        uint old;
        Is(VirtualProtectEx(h, P(0x400100), P(4), 0x40, out old) && old == 0x20, "VirtualProtectEx");
        var patch = new byte[] { 0x90, 0xE8, 0x12, 0x34 };
        IntPtr done;
        Is(WriteProcessMemory(h, P(0x400100), patch, P(4), out done) && done == P(4), "WriteProcessMemory");
        byte[] back = Read(h, 0x400100, 4);
        Is(back != null && back[1] == 0xE8 && back[3] == 0x34, "write read back");
        Is(FlushInstructionCache(h, P(0x400100), P(4)), "FlushInstructionCache");

        long a = VirtualAllocEx(h, IntPtr.Zero, P(100), 0x3000, 0x40).ToInt64();
        long b = VirtualAllocEx(h, IntPtr.Zero, P(256), 0x3000, 0x40).ToInt64();
        Is(a != 0 && b >= a + 100 && b < 0x100000000L && a % 16 == 0 && b % 16 == 0, "VirtualAllocEx twice");
        Is(WriteProcessMemory(h, P(b), patch, P(4), out done) && Read(h, b, 4)[1] == 0xE8, "write to arena");
        Is(VirtualAllocEx(h, IntPtr.Zero, P(0x200000), 0x3000, 0x40) == IntPtr.Zero, "arena full");
        Is(CloseHandle(h), "CloseHandle");

        int dark = 1;
        Is(SendMessage(P(1), 0x0B, IntPtr.Zero, IntPtr.Zero) == IntPtr.Zero, "SendMessage");
        Is(DwmSetWindowAttribute(P(1), 20, ref dark, 4) == 0, "DwmSetWindowAttribute");
        Is(SetWindowTheme(P(1), "DarkMode_Explorer", null) == 0, "SetWindowTheme");
        Console.WriteLine(failed == 0 ? "OK: arena blocks 0x" + a.ToString("X") + ", 0x" + b.ToString("X") : failed + " failed");
        return failed == 0 ? 0 : 1;
    }
}
