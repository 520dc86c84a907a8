/*
 * Checks the trainer's attach cycle. A trainer built with start false shows its waiting text;
 * after Start it drops the waiting panel, titles the window with the own squad and lists the
 * players; once the game stops, the panel returns. A start given an extra script line stays
 * waiting with a status. Stopping the game while a second process of the same name runs still
 * returns to waiting.
 */
extern alias A3Trainer;
using System.Linq;
using System.Windows.Forms;
using A3Trainer::A3_Trainer.View;
using Xunit;

public class AttachTests
{
    [Fact]
    public void WaitsAttachesShowsTheSquadAndWaitsAgainWhenTheGameEnds()
    {
        using (var trainer = new Trainer(start: false))
        {
            Assert.StartsWith("Warte auf Anstoss 3 …", trainer.Waiting.Text);
            Assert.NotNull(trainer.Waiting.Parent);
            trainer.Start();
            Assert.True(trainer.WaitFor(() => trainer.Waiting.Parent == null, 1500));
            Assert.EndsWith("Eigener Kader: SV Nordheim", trainer.Window.Text);
            ListView list = Trainer.Get<ListView>(trainer.View<PlayerView>("playerView"), "list");
            // Player names are read from the second column, in list order.
            Assert.Equal(new[] { "Meier, Hans", "Schulz, Otto", "Braun, Karl", "Lange, Fritz" },
                list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            trainer.Game.Stop();
            Assert.True(trainer.WaitFor(() => trainer.Waiting.Parent != null));
        }
    }

    [Fact]
    public void StaysWaitingWithAStatusWhenTheMarkersDoNotMatch()
    {
        using (var trainer = new Trainer(start: false))
        {
            trainer.Start("0xC02550 u32 0\n");
            Assert.True(trainer.WaitFor(() => trainer.Waiting.Text.Contains("nicht unterstützt")), trainer.Waiting.Text);
            Assert.NotNull(trainer.Waiting.Parent);
        }
    }

    [Fact]
    public void WaitsAgainWhenTheGameEndsWhileAnotherBuildRuns()
    {
        using (var trainer = new Trainer())
        using (new GameStandIn(A3Trainer::A3_Trainer.A3Observer.ProcessName, Trainer.Sample + "0xC02550 u32 0\n"))
        {
            trainer.Game.Stop();
            Assert.True(trainer.WaitFor(() => trainer.Waiting.Parent != null), "kein Warten");
        }
    }
}
