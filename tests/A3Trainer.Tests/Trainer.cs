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
        try
        {
            Window.Show();
            if (!start) return;
            Start(extra);
            Assert.True(WaitFor(() => Waiting.Parent == null), "nicht verbunden");
            // Under Mono the list's first selection may come before its handle exists and then
            // shows no player; reloading selects it again, as a user's click would.
            object view = View<object>("playerView");
            if (!WaitFor(() => Get<object>(view, "shown") != null, 1000))
                Click((Control)view, "Neu laden");
            Assert.True(WaitFor(() => Get<object>(view, "shown") != null), "kein Spieler gezeigt");
        }
        catch
        {
            Dispose();
            throw;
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

    /// <summary>Clicks the button with this text, first bringing its tab pages to the front.</summary>
    internal static void Click(Control root, string text)
    {
        Button button = Find<Button>(root, b => b.Text == text);
        Front(button);
        button.PerformClick();
        Application.DoEvents();
    }

    /// <summary>Brings the tab pages that hold the control to the front.</summary>
    internal static void Front(Control control)
    {
        for (Control c = control; c != null; c = c.Parent)
            if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
        Application.DoEvents();
    }

    internal string Text(uint address, int length)
    {
        byte[] data = Read(address, length);
        return System.Text.Encoding.GetEncoding(1252).GetString(data, 0, Array.IndexOf(data, (byte)0));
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
        try
        {
            Window.Close();
            // The observer notices the closing after its pause of a second; until then it may
            // still call into this window, so it is waited for before the window goes.
            WaitFor(() => false, 1200);
            Window.Dispose();
            // Views that were not on screen at the end are disposed too; under Mono their
            // stale window handles otherwise disturb the next test's window.
            foreach (FieldInfo field in typeof(MainWindow).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                if (typeof(Control).IsAssignableFrom(field.FieldType)) ((Control)field.GetValue(Window)).Dispose();
        }
        finally
        {
            if (Game != null) Game.Dispose();
        }
    }
}
