extern alias ObmeLia;
using System.Text;
using ObmeLia::AnstossTrainer.Shared;
using ObmeLia::ObmeLia.Controller;
using Xunit;

/// <summary>Attaching tells the supported builds from an unsupported one and from other programs.</summary>
public class AttachTests
{
    internal static string Header(uint stamp, uint size, string extra = "")
    {
        return "image 0x8B2000\n0x400000 bytes 4D 5A\n0x40003C u32 0x80\n0x400080 bytes 50 45 00 00\n"
            + "0x400088 u32 " + stamp + "\n0x400098 u16 0x10B\n0x4000D0 u32 " + size + "\n" + extra;
    }

    /// <summary>Trainer count, age year and a name pool at the GOG guess (original + 0x3140).</summary>
    private const string GogAnchors = "0x8297A2 i16 1960\n0x8297A6 i16 2\n0xC00E98 u32 0x400000 0x400010 5\n";

    [Theory]
    [InlineData("verl", 0x377C6FD9u, 0x87A000u)]   // Verlängerung: known, not supported
    [InlineData("anstoss2", 0x12345678u, 0x8B2000u)] // no registry key in the image: not the game
    public void OtherBuildsAndProgramsStayDetached(string name, uint stamp, uint size)
    {
        using (var game = new GameStandIn(name, Header(stamp, size)))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out bool attached, out bool isGog);
            Assert.False(attached);
            Assert.Null(memory.Build);
            Assert.Null(memory.mProc.Process);
        }
    }

    [Fact]
    public void GogLayoutIsVerifiedOnlyWhenItsAnchorsHold()
    {
        using (var game = new GameStandIn("run", Header(0, 0x8BD000, GogAnchors)))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out bool attached, out bool isGog);
            Assert.True(attached && isGog);
            Assert.Same(GameBuild.Gog, memory.Build);
            Assert.True(memory.Layout.IsVerified);
            Assert.False(memory.Layout.HasOriginalBuildAnchors);
            Assert.Equal(Settings.GogOffset, FixedAddresses.RuntimeShiftFor(memory, memory.Layout));
        }
        // Without the anchors the guess stays unverified: attached, but the fixed addresses stay off.
        using (var game = new GameStandIn("run", Header(0, 0x8BD000)))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out bool attached, out bool isGog);
            Assert.True(attached && isGog);
            Assert.False(memory.Layout.IsVerified);
            Assert.StartsWith("Trainer 0", memory.Layout.FailedCalibrationSignature);
            Assert.Null(FixedAddresses.For(memory));
        }
    }

    [Fact]
    public void UnknownBuildWithTheGamesKeyTriesGogThenOriginalAddressing()
    {
        string key = "0x401000 str \"" + Encoding.ASCII.GetString(GameBuildDetector.Signature) + "\"\n";
        // Anchors at the original offsets only: the GOG guess fails, the original addressing holds.
        using (var game = new GameStandIn("anstoss2", Header(0x1111, 0x8B2000, key + "0x826662 i16 1960\n0x826666 i16 1\n0xBFDD58 u32 0x400000 0x400010 5\n")))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out bool attached, out bool isGog);
            Assert.True(attached);
            Assert.False(isGog);
            Assert.False(memory.Build.IsKnown);
            Assert.True(memory.Layout.IsVerified && !memory.Layout.HasOriginalBuildAnchors);
            Assert.Equal(0u, FixedAddresses.RuntimeShiftFor(memory, memory.Layout));
        }
    }
}
