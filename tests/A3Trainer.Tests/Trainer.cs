extern alias A3Trainer;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using A3Trainer::A3_Trainer;
using A3Trainer::AnstossTrainer.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The A3-Trainer's window, shown, with the game stand-in holding stubs/a3-sample.txt (plus extra
/// description lines) under the game's process name, and a second ProcessMemory to look into it.
/// </summary>
sealed class Trainer : IDisposable
{
    internal static readonly string Sample = File.ReadAllText(Path.Combine(GameStandIn.Root, "stubs", "a3-sample.txt"));

    internal readonly MainWindow Window = new MainWindow();
    internal GameStandIn Game;
    internal readonly ProcessMemory Memory = new ProcessMemory();

    internal Trainer(string extra = "", bool start = true)
    {
        Window.Show();
        if (start)
        {
            Start(extra);
            Assert.True(WaitFor(() => Waiting.Parent == null), "nicht verbunden");
        }
    }

    internal void Start(string extra = "")
    {
        Game = new GameStandIn(A3Observer.ProcessName, Sample + extra);
        Memory.Attach(Process.GetProcessesByName(A3Observer.ProcessName).Single(p => p.Id == Game.Process.Id));
    }

    internal Label Waiting { get { return Get<Label>(Window, "waiting"); } }

    /// <summary>Pumps the window's messages until the condition holds or the time is up.</summary>
    internal bool WaitFor(Func<bool> condition, int milliseconds = 2500)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < milliseconds)
        {
            Application.DoEvents();
            if (condition()) return true;
            Thread.Sleep(20);
        }
        return condition();
    }

    internal void Menu(params string[] path)
    {
        ToolStripMenuItem item = Window.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == path[0]);
        foreach (string text in path.Skip(1))
            item = item.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith(text));
        item.PerformClick();
        Application.DoEvents();
    }

    internal static T Get<T>(object owner, string field)
    {
        return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    internal T View<T>(string field) { return Get<T>(Window, field); }

    internal byte[] Read(uint address, int length) { return Memory.ReadBytesAtAddress(address, length); }
    internal int Word(uint address) { return BitConverter.ToInt16(Read(address, 2), 0); }
    internal int Dword(uint address) { return BitConverter.ToInt32(Read(address, 4), 0); }
    internal void Write(uint address, params byte[] data) { Assert.True(Memory.WriteBytesAtAddress(address, data)); }

    internal static void Click(Control root, string text)
    {
        Find<Button>(root, b => b.Text == text).PerformClick();
        Application.DoEvents();
    }

    internal static T Find<T>(Control root, Func<T, bool> match) where T : Control
    {
        foreach (Control child in root.Controls)
        {
            if (child is T && match((T)child)) return (T)child;
            T found = Find(child, match);
            if (found != null) return found;
        }
        return null;
    }

    public void Dispose()
    {
        Window.Close();
        Window.Dispose();
        if (Game != null) Game.Dispose();
    }
}
