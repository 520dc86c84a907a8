/*
 * Runs ProcessMemory through its whole lifecycle against a game process started from a small
 * memory description of an image size and values at addresses. Reads return null before attaching
 * and outside mapped memory. Writes and executable allocations land in the target. After the
 * process stops and Detach runs, reads give null and writes give false. What was written is
 * checked through the process's /proc mem file, without going through ProcessMemory.
 */
extern alias ObmeLia;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ObmeLia::AnstossTrainer.Shared;
using Xunit;

public class ProcessMemoryTests
{
    [Fact]
    public void AttachesReadsWritesAllocatesAndDetaches()
    {
        using (var game = new GameStandIn("anstoss2", "image 0x10000\n0x400000 bytes 4D 5A\n0x400120 str \"Müller Köln\"\n0x400130 u16 0x1234\n"))
        {
            var memory = new ProcessMemory();
            Assert.Null(memory.ReadBytesAtAddress(0x400000, 2));
            // Attach is given the process whose id matches the started game, since more than one
            // process may share the name.
            Assert.True(memory.Attach(Process.GetProcessesByName("anstoss2").Single(p => p.Id == game.Process.Id)));
            Assert.Equal(0x400000u, memory.ModuleBase);
            Assert.True(memory.ModuleSize >= 0x10000);
            Assert.Equal(new byte[] { 0x4D, 0x5A }, memory.ReadBytesAtAddress(0x400000, 2));
            Assert.Equal("Müller Köln", memory.ReadStringAtAddress(0x400120, 32, Encoding.GetEncoding("iso-8859-1")));
            // ReadUInt16 takes the address as a hex string, here with a 0x prefix; WriteBytes
            // below takes one without it.
            Assert.Equal(0x1234, memory.ReadUInt16("0x400130"));
            Assert.Null(memory.ReadBytesAtAddress(0x10000000, 4));

            memory.WriteBytes("400200", new byte[] { 7, 8 });
            Assert.True(memory.WriteBytesAtAddress(0x400202, new byte[] { 9 }));
            uint? first = memory.AllocateExecutable(96), second = memory.AllocateExecutable(96);
            // The second block must start at least 96 bytes after the first, so the two never
            // overlap.
            Assert.True(first.HasValue && second.HasValue && second.Value >= first.Value + 96);
            Assert.True(memory.WriteCode(second.Value, new byte[] { 0x90, 0xC3 }));
            // The stand-in holds what was written, seen from outside the trainer.
            Assert.Equal(new byte[] { 7, 8, 9 }, ReadFromOutside(game.Process.Id, 0x400200, 3));
            Assert.Equal(new byte[] { 0x90, 0xC3 }, ReadFromOutside(game.Process.Id, second.Value, 2));

            game.Stop();
            Assert.Null(memory.ReadBytesAtAddress(0x400000, 2));
            memory.Detach();
            Assert.Null(memory.mProc.Process);
            Assert.False(memory.WriteBytesAtAddress(0x400200, new byte[] { 1 }));
        }
    }

    private static byte[] ReadFromOutside(int pid, uint address, int length)
    {
        // Linux exposes a process's memory as /proc/<pid>/mem, where the file offset is the
        // virtual address, so seeking to the address reads straight from the target.
        using (var mem = new FileStream("/proc/" + pid + "/mem", FileMode.Open, FileAccess.Read))
        {
            mem.Seek(address, SeekOrigin.Begin);
            var buffer = new byte[length];
            mem.Read(buffer, 0, length);
            return buffer;
        }
    }
}
