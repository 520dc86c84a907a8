/*
 * Drives the main menu through the help page's tabs, online help through a replaceable
 * StartProcess, the failure path with its log entry and message box, and the About dialog through
 * ShowDialogBox. It then walks back and forward through the history and takes the interview hook
 * from install to restore and to reinstall after the game restarts.
 */
extern alias A3Trainer;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using A3Trainer::A3_Trainer;
using A3Trainer::A3_Trainer.Controller;
using A3Trainer::AnstossTrainer.Shared;
using Xunit;
using static Trainer;

public class MenuTests
{
    [Fact]
    public void HelpShowsItsTabsOnlineHelpOpensOrReportsAndAboutShowsTheDialog()
    {
        // Passing start: false shows the window without a game, which is enough for the help menu.
        using (var t = new Trainer(start: false))
        {
            t.Menu("?", "Hilfe");
            Assert.EndsWith("Hilfe", t.Window.Text);
            TabControl pages = Get<TabControl>(t.View<object>("helpView"), "pages");
            Assert.Equal(new[] { "Erste Schritte", "Spieler", "Verein", "Trainer", "Spielmechaniken" },
                pages.TabPages.Cast<TabPage>().Select(p => p.Text));

            string opened = null;
            t.Window.StartProcess = url => opened = url;
            t.Menu("?", "Onlinehilfe");
            Assert.Equal(MainWindow.HelpUrl, opened);
            // When it can't be opened, the error is logged and a message box tells the user.
            t.Window.StartProcess = url => { throw new InvalidOperationException("kein Browser"); };
            string shown = null;
            // The message box blocks inside t.Menu; a WinForms timer still ticks in its modal
            // loop, records each other form's caption and closes that form.
            var closer = new Timer { Interval = 200 };
            closer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != t.Window).ToList())
                {
                    shown = form.Text;
                    form.Close();
                }
            };
            closer.Start();
            t.Menu("?", "Onlinehilfe");
            closer.Dispose();
            Assert.Equal("Hilfe", shown);
            Assert.Contains("Onlinehilfe konnte nicht geöffnet werden", File.ReadAllText(Path.Combine(Logger.LogFolder, "trainer.log")).Split('\n').Last(l => l.Contains("ERROR")));

            // The hook returns OK without showing the dialog, keeping only its caption.
            t.Window.ShowDialogBox = dialog => { shown = dialog.Text; return DialogResult.OK; };
            t.Menu("?", "Über");
            Assert.Equal("Über A3-Trainer", shown);
        }
    }

    [Fact]
    public void BackAndForwardWalkTheHistory()
    {
        using (var t = new Trainer())
        {
            t.Menu("Verein", "Eigener Verein");
            t.Menu("Trainer", "Manager");
            // The window opens on the own squad, so the history is squad, club, manager; ◀ goes to
            // club, Alt+Left to squad, and Alt+Right and ▶ move forward again.
            t.Menu("◀");
            Assert.EndsWith("Verein: SV Nordheim", t.Window.Text);
            // ProcessCmdKey is not public, so Alt+Left and Alt+Right go in through reflection with
            // an empty Message.
            MethodInfo key = typeof(TrainerShell).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
            key.Invoke(t.Window, new object[] { new Message(), Keys.Alt | Keys.Left });
            Assert.EndsWith("Eigener Kader: SV Nordheim", t.Window.Text);
            key.Invoke(t.Window, new object[] { new Message(), Keys.Alt | Keys.Right });
            Assert.EndsWith("Verein: SV Nordheim", t.Window.Text);
            t.Menu("▶");
            Assert.EndsWith("Manager (Spieler 1)", t.Window.Text);
        }
    }

    [Fact]
    public void InterviewEffectsInstallTheHookShowTheEffectsAndRestoreTheCall()
    {
        using (var t = new Trainer())
        {
            byte[] original = t.Read(A3Addresses.InterviewCallSite, 5);
            t.Menu("Spielmechaniken", "Interviews");
            byte[] call = t.Read(A3Addresses.InterviewCallSite, 5);
            // A CALL's target is its address + 5 + the rel32 at byte 1; the target lies CodeOffset
            // bytes into the stub, so subtracting CodeOffset gives the stub's start.
            uint stub = (uint)(A3Addresses.InterviewCallSite + 5 + BitConverter.ToInt32(call, 1)) - InterviewEffects.CodeOffset;
            byte[] built = InterviewEffects.BuildStub(stub), written = t.Read(stub, InterviewEffects.StubSize);
            // The 8-byte head and the code from CodeOffset must match BuildStub; the fields
            // between them change at run time.
            Assert.Equal(built.Take(8).Concat(built.Skip(InterviewEffects.CodeOffset)), written.Take(8).Concat(written.Skip(InterviewEffects.CodeOffset)));

            // The game's part: an answer's effects copied by the stub, and its counter raised.
            t.Write(stub + 16, new[] { 2, -1, 0, 3 }.SelectMany(BitConverter.GetBytes).ToArray());
            t.Write(stub + 8, 1, 0, 0, 0);
            Assert.True(t.WaitFor(() => t.Text(A3Addresses.InterviewText, 64) == "Wirkung: Mannschaft +2, Fans -1, Vorstand 0, Presse +3"));
            // The same answer is not written again, so the game may use the text meanwhile.
            t.Write(A3Addresses.InterviewText, 0);
            // Waits 600 ms with no condition before checking that the text stayed cleared.
            t.WaitFor(() => false, 600);
            Assert.Equal("", t.Text(A3Addresses.InterviewText, 64));
            // Unchecking the menu item puts the original 5 call bytes back.
            t.Menu("Spielmechaniken", "Interviews");
            Assert.Equal(original, t.Read(A3Addresses.InterviewCallSite, 5));

            // Checked while the game goes and comes back: the new game gets the hook once attached.
            t.Menu("Spielmechaniken", "Interviews");
            t.Game.Dispose();
            // The waiting label gets a parent once the trainer has lost the game.
            Assert.True(t.WaitFor(() => t.Waiting.Parent != null));
            t.Start();
            Assert.True(t.WaitFor(() => !t.Read(A3Addresses.InterviewCallSite, 5).SequenceEqual(original)));
        }
    }
}
