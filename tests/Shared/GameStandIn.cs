using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Starts the game stand-in (stubs/build/game, built by `make -C stubs`) under a game's process
/// name with a memory description, and ends it on Dispose. Mono names a process after its
/// executable, so the stand-in runs as a copy named like the game.
/// </summary>
internal sealed class GameStandIn : IDisposable
{
    internal static readonly string Root = FindRoot();

    private readonly string folder;

    internal Process Process { get; private set; }

    internal GameStandIn(string processName, string description)
    {
        this.folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(this.folder);
        string descriptionFile = Path.Combine(this.folder, "memory.txt");
        File.WriteAllText(descriptionFile, description);
        string exe = Path.Combine(this.folder, processName);
        File.Copy(Path.Combine(Root, "stubs", "build", "game"), exe);
        Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
        this.Process = Process.Start(new ProcessStartInfo(exe, "\"" + descriptionFile + "\"") { UseShellExecute = false, RedirectStandardError = true });
        string line = this.Process.StandardError.ReadLine();
        if (line != "game: ready")
            throw new InvalidOperationException("Stand-in not started: " + line);
    }

    /// <summary>Ends the stand-in as the game ends, and waits until it is gone.</summary>
    internal void Stop()
    {
        if (!this.Process.HasExited)
        {
            this.Process.Kill();
            this.Process.WaitForExit();
        }
    }

    public void Dispose()
    {
        Stop();
        Directory.Delete(this.folder, true);
    }

    private static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        return dir;
    }
}
