/*
 * Checks two views that need no game. HelpView shows four named tabs once its help is loaded.
 * AboutDialog lists its project link and the log folder and opens links through the static
 * AboutDialog.Open delegate, which the test swaps for a recorder and restores afterwards. The
 * trainer's icon resource is checked last.
 */
extern alias ObmeLia;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using ObmeLia::ObmeLia.View;
using Xunit;

public class HelpAndAboutTests
{
    [Fact]
    public void HelpShowsItsTabsAndAboutItsLinksAndLogFolder()
    {
        using (var help = new HelpView())
        {
            help.EnsureHelpLoaded();
            var tabs = help.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>();
            Assert.Equal(new[] { "Erste Schritte", "Verein", "Spieler und Trainer", "Ligen und Spielmechaniken" }, tabs.Select(t => t.Text));
        }

        var opened = new List<string>();
        // Open is static, so the real opener is kept here and restored in finally; otherwise later
        // tests would still call the recorder.
        var open = AboutDialog.Open;
        AboutDialog.Open = opened.Add;
        try
        {
            using (var about = new AboutDialog())
            {
                var links = about.Controls.OfType<LinkLabel>().SelectMany(l => l.Links.Cast<LinkLabel.Link>()).Select(l => (string)l.LinkData).ToList();
                Assert.Contains(AboutDialog.GithubUrl, links);
                Assert.Contains(AboutDialog.LogFolder, links);
                about.OpenLink(AboutDialog.LogFolder);
                Assert.True(Directory.Exists(AboutDialog.LogFolder));
                // The recorder shows that exactly one open call was made, with the folder path as
                // given.
                Assert.Equal(new[] { AboutDialog.LogFolder }, opened);
            }
        }
        finally
        {
            AboutDialog.Open = open;
        }
        // The window's icon, which the designer code of the Trainer reads at start.
        Assert.IsType<Icon>(new ResourceManager("ObmeLia.Trainer", typeof(HelpView).Assembly).GetObject("$this.Icon"));
    }
}
