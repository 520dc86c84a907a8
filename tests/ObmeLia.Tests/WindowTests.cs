extern alias ObmeLia;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObmeLia::AnstossTrainer.Shared;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.View;
using Xunit;
using static PlayerViewTests;
using AddressType = ObmeLia::ObmeLia.Model.PlayerEnums.AddressType;
using Trainer = ObmeLia::ObmeLia.Trainer;

/// <summary>The window's own jobs: start and attach, ? › Hilfe and Über, and the ◀ ▶ history.</summary>
public class WindowTests
{
    /// <summary>Pumps the window's messages, as Application.Run does, until done holds or time is up.</summary>
    private static bool Within(double seconds, Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done())
        {
            if (watch.Elapsed.TotalSeconds > seconds)
                return false;
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return true;
    }

    /// <summary>
    /// The observer takes any process named like a build, and other test runs on this machine
    /// start such stand-ins too: waits until none but ours runs.
    /// </summary>
    private static void Alone(params GameStandIn[] ours) =>
        Assert.True(Within(30, () => new[] { "anstoss2", "run", "verl" }.SelectMany(Process.GetProcessesByName).All(p => ours.Any(o => o.Process.Id == p.Id))));

    /// <summary>The log past the given length, read so that the trainer may go on writing it.</summary>
    private static string News(string log, long from)
    {
        if (!File.Exists(log))
            return "";
        using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            stream.Position = from;
            return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }
    }

    private static ToolStripMenuItem Menu(ToolStripItemCollection items, string text) =>
        items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);

    private static string[] TrainerMenu(Trainer trainer) =>
        Menu(trainer.MainMenuStrip.Items, "Trainer").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray();

    /// <summary>The screen in the content panel and the window title after the " :: ".</summary>
    private static string Screen(Trainer trainer) =>
        new Control[] { trainer.PlayerView, trainer.CoachView, trainer.HelpView, trainer.LeagueView }.Single(v => v.Parent != null).GetType().Name
        + " " + trainer.Text.Substring(trainer.Text.IndexOf(" :: ") + 4);

    [Fact]
    public void StartsTellsOtherImagesApartAttachesToTheGameAndDetachesWhenItEnds()
    {
        string log = Path.Combine(AboutDialog.LogFolder, "trainer.log");
        long logged = File.Exists(log) ? new FileInfo(log).Length : 0;
        using (var verl = new GameStandIn("verl", AttachTests.Header(0x377C6FD9, 0x87A000)))
        using (var other = new GameStandIn("anstoss2", AttachTests.Header(0x12345678, 0x8B2000)))
        using (var trainer = new Trainer())
        {
            try
            {
                // Load starts the observer; neither image is attached, each is logged for what it is.
                Alone(verl, other);
                trainer.Show();
                Assert.True(Within(2, () => News(log, logged).Contains("Verlängerung (verl.exe) wird nicht unterstützt - nicht verbunden.")
                    && News(log, logged).Contains("anstoss2 ist kein Anstoss 2 Gold - nicht verbunden.")));
                Within(1.2, () => false);
                Assert.False(trainer.Anstoss.IsRunning);
                Assert.Empty(TrainerMenu(trainer));

                // The observer looks once a second: the game is found on its next pass.
                using (var game = new GameStandIn("anstoss2", GameControllerTests.Sample))
                {
                    Assert.True(Within(2, () => trainer.Anstoss.IsRunning));
                    Assert.Equal(game.Process.Id, trainer.Anstoss.Process.Id);
                    Assert.Same(GameBuild.Original, trainer.Memory.Build);
                    Assert.Equal(new[] { "Max Mustermann", "Erika Beispiel" }, TrainerMenu(trainer));
                    Assert.Equal(new[] { 0, 1 }, Menu(trainer.MainMenuStrip.Items, "Trainer").DropDownItems.Cast<ToolStripItem>().Select(i => (int)i.Tag));

                    game.Stop();
                    Assert.True(Within(3, () => !trainer.Anstoss.IsRunning));
                    Assert.Null(trainer.Anstoss.Process);
                    Assert.Null(trainer.Memory.mProc.Process);
                    Assert.Empty(TrainerMenu(trainer));
                }
            }
            finally
            {
                // Closing ends the observer thread, as it does for the user.
                trainer.Close();
            }
        }
    }

    [Fact]
    public void HelpAndAboutOpenFromTheQuestionMarkMenu()
    {
        using (var trainer = new Trainer())
        {
            Form dialog = null;
            trainer.ShowDialogBox = form => { dialog = form; return DialogResult.OK; };
            ToolStripMenuItem menu = Menu(trainer.MainMenuStrip.Items, "?");
            Menu(menu.DropDownItems, "Hilfe").PerformClick();
            Assert.Equal("HelpView Hilfe", Screen(trainer));
            Menu(menu.DropDownItems, "Über …").PerformClick();
            Assert.IsType<AboutDialog>(dialog);
        }
    }

    [Fact]
    public void BackAndForwardWalkTheScreensAndShowEachEntryAsItWas()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("players")))
        using (var trainer = new Trainer())
        {
            try
            {
                Alone(game);
                trainer.Show();
                Assert.True(Within(2, () => trainer.Anstoss.IsRunning));
                Assert.Equal(game.Process.Id, trainer.Anstoss.Process.Id);
                ToolStripItemCollection items = trainer.MainMenuStrip.Items;
                ToolStripItem back = items["backToolStripMenuItem"], forward = items["forwardToolStripMenuItem"];
                Assert.False(back.Enabled || forward.Enabled);
                Menu(Menu(items, "Trainer").DropDownItems, "Max Mustermann").PerformClick();
                Menu(Menu(items, "Trainer").DropDownItems, "Erika Beispiel").PerformClick();
                Menu(Menu(items, "?").DropDownItems, "Hilfe").PerformClick();

                // One view, two entries: each step reads its trainer again (the first field: Vorname).
                Func<ToolStripItem, string> step = button => { button.PerformClick(); return Screen(trainer) + " " + All(trainer.CoachView).OfType<TextBox>().First().Text; };
                Assert.Equal("CoachView Erika Beispiel Erika", step(back));
                Assert.Equal("CoachView Max Mustermann Max", step(back));
                back.PerformClick();
                Assert.Equal("PlayerView Eigene Mannschaft", Screen(trainer));
                Assert.False(back.Enabled);
                Assert.Equal("CoachView Max Mustermann Max", step(forward));
                Assert.True(forward.Enabled);

                // A new screen drops the entries ahead.
                Menu(items, "Ligen").PerformClick();
                Assert.Equal("LeagueView Ligen", Screen(trainer));
                Assert.False(forward.Enabled);
                Assert.Equal("CoachView Max Mustermann Max", step(back));
            }
            finally
            {
                trainer.Close();
            }
        }
    }
}
