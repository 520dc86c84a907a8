/*
 * Builds a fixed-size modal dialog with a 64x64 logo, the assembly's informational version, a
 * tagline, credit labels and clickable link labels for web addresses and the log folder. The
 * constructor places every control at absolute coordinates and calls AddLink, which marks the link
 * spans inside each label's text and routes clicks to OpenLink. OpenLink creates the log folder
 * first when that is the target, then passes the target to the static Open delegate and reports
 * any exception through the static ShowError delegate. Both delegates are static fields, so
 * replacing one affects every dialog instance.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ObmeLia.View
{
    /// <summary>Programminformationen: Logo, Version, GitHub-/Forum-Link, Protokollordner.</summary>
    public class AboutDialog : Form
    {
        /// <summary>Link zum Quellcode-Repository.</summary>
        internal const string GithubUrl = "https://github.com/syvoza/ELRIRIX-Trainer";
        /// <summary>Link zum Support-Thema im Forum.</summary>
        internal const string ForumUrl = "https://forum.example/index.php/topic,4619.0.html";
        /// <summary>Link zum Thema des Mitwirkenden.</summary>
        internal const string CyreriaUrl = "https://forum.example/index.php/topic,6260.0.html";
        /// <summary>Link zum Beitrag mit Hilfe bei der Adressrecherche.</summary>
        internal const string TwentyTwoUrl = "https://forum.example/index.php/topic,4619.msg434382.html#msg434382";
        /// <summary>Öffnet Links bzw. Ordner; austauschbar für die Tests.</summary>
        internal static Action<string> Open = delegate(string target)
        {
            // With UseShellExecute the shell chooses the handler, so a web address opens in the
            // default browser and a folder path opens in the file explorer.
            Process.Start(new ProcessStartInfo { FileName = target, UseShellExecute = true });
        };
        /// <summary>Fehlerdialog als WinForms-MessageBox; austauschbar für die Tests.</summary>
        internal static Action<IWin32Window, string, string> ShowError =
            delegate(IWin32Window owner, string text, string caption)
            {
                // Passing the owner keeps the box modal to the dialog; it has only an OK button
                // and a warning icon.
                MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            };

        /// <summary>
        /// The folder sits under the per-user local application data folder and is only computed
        /// here; OpenLink creates it when its link is clicked.
        /// </summary>
        internal static string LogFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ELRIRIX-Trainer"); }
        }
        /// <summary>fortlaufende Versionsnummer aus dem Assembly</summary>
        internal static string Version
        {
            get
            {
                AssemblyInformationalVersionAttribute attr = (AssemblyInformationalVersionAttribute)
                    Attribute.GetCustomAttribute(typeof(AboutDialog).Assembly, typeof(AssemblyInformationalVersionAttribute));
                // Returns the attribute string unchanged; the constructor adds the leading "v" for
                // display.
                return attr.InformationalVersion;
            }
        }

        /// <summary>Logo des Trainers, bikubisch auf 64x64 verkleinert.</summary>
        private static Bitmap LoadLogo()
        {
            // The returned bitmap is new and belongs to the caller; the source resource bitmap is
            // disposed by the using block once it has been drawn.
            Bitmap small = new Bitmap(64, 64);
            using (Bitmap src = Properties.Resources.Trainer_Logo)
            using (Graphics g = Graphics.FromImage(small))
            {
                // Bicubic interpolation with high-quality pixel offset gives a smooth downscale;
                // drawing into 0,0,64,64 stretches the whole source to the square regardless of
                // its aspect ratio.
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(src, 0, 0, 64, 64);
            }
            return small;
        }

        /// <summary>
        /// One tooltip is shared by all link labels; it is not in a components container, so the
        /// Dispose override releases it.
        /// </summary>
        private readonly ToolTip tip = new ToolTip();

        public AboutDialog()
        {
            Text = "Über ELRIRIX-Trainer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = SystemFonts.MessageBoxFont;
            // Every control below uses absolute coordinates inside this 480x304 area; for example
            // the OK button ends at 266 + 28 = 294, leaving a 10 px bottom margin, so resizing
            // means shifting them.
            ClientSize = new Size(480, 304);

            PictureBox logo = new PictureBox { Name = "Logo", Image = LoadLogo(), SizeMode = PictureBoxSizeMode.Normal };
            logo.SetBounds(12, 12, 64, 64);
            Controls.Add(logo);
            // The dialog owns the bitmap LoadLogo returns; the picture box does not dispose it.
            Image logoImage = logo.Image;
            Disposed += (s, e) => logoImage.Dispose();

            // left = 88 puts the text column right of the logo (12 + 64 plus a 12 px gap); w = 480
            // - 88 - 12 = 380 leaves a 12 px right margin.
            int left = 88, w = ClientSize.Width - left - 12;
            Label title = new Label { Name = "TitleLabel", Text = "ELRIRIX-Trainer", Font = new Font(Font.FontFamily, Font.Size * 1.5f, FontStyle.Bold), AutoSize = false };
            // The title is w - 110 = 270 px wide and ends at x 358, exactly where the version
            // label starts.
            title.SetBounds(left, 10, w - 110, 30);
            Label version = new Label { Name = "VersionLabel", Text = "v" + Version, AutoSize = false, TextAlign = ContentAlignment.MiddleRight, ForeColor = SystemColors.GrayText };
            // x = 480 - 122 = 358 with width 110 right-aligns the version so it ends 12 px from
            // the right edge.
            version.SetBounds(ClientSize.Width - 122, 14, 110, 22);
            Label tagline = new Label { Text = "Echtzeit-Speichereditor für Anstoss 2 Gold.", AutoSize = false };
            tagline.SetBounds(left, 44, w, 20);
            Controls.Add(title); Controls.Add(version); Controls.Add(tagline);

            // With a single (word, target) pair the URL part after the prefix becomes the link and
            // AddLink also shows the target as a tooltip.
            AddLink(left, 72, w, 20, "GitHub: " + GithubUrl, GithubUrl, GithubUrl);
            AddLink(left, 94, w, 20, "Mit Unterstützung der Mitglieder des forum.example-Forums.", "forum.example", ForumUrl);

            Label concept = new Label { Text = "Nach einer Idee von Erik Beispielmann.", AutoSize = false };
            concept.SetBounds(left, 122, w, 20);
            Label contributor = new Label { Text = "Contributor: cyreria-", AutoSize = false };
            contributor.SetBounds(left, 150, w, 20);
            Controls.Add(concept); Controls.Add(contributor);
            // Two pairs make two links in one label, so no tooltip is set; the spaces around the
            // second word stop IndexOf from matching it inside a longer word, and AddLink trims
            // them before underlining.
            AddLink(left, 178, w, 36, "Vielen Dank an cyreria- für die Vorarbeit und an Adressfuchs für den Beistand bei der Adressrecherche!",
                "cyreria-", CyreriaUrl, " Adressfuchs ", TwentyTwoUrl);

            // The embedded newline puts the path on a second line, which is why this label is 36
            // px high.
            AddLink(left, 222, w, 36, "Protokoll:\n" + LogFolder, LogFolder, LogFolder);

            Button ok = new Button { Name = "OkButton", Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(ClientSize.Width - 102, 266, 90, 28);
            Controls.Add(ok);
            // The same button serves Enter and Escape, so both close the dialog with
            // DialogResult.OK.
            CancelButton = AcceptButton = ok;
        }

        /// <summary>LinkLabel für Web-Adressen bzw. (für den Protokollordner) Ordnerpfade; weitere
        /// linkfähige Wortfolgen sind als (Wort, Ziel)-Paare mitgibbar.</summary>
        private void AddLink(int x, int y, int w, int h, string text, params string[] parts)
        {
            // AutoEllipsis cuts text that does not fit the fixed bounds; Links.Clear removes the
            // default link over the whole text so only the listed spans are clickable.
            LinkLabel link = new LinkLabel { Text = text, AutoSize = false, AutoEllipsis = true };
            link.Links.Clear();
            // parts is read in (word, target) pairs, so it must have an even length.
            for (int i = 0; i < parts.Length; i += 2)
            {
                string word = parts[i];
                string label = word.Trim(); // führende/folgende Leerzeichen nicht unterstreichen
                // Start of the trimmed word = position of the padded word in text + offset of the
                // trimmed word inside it; a word with one leading space found at index 40 gives
                // start 41.
                int start = text.IndexOf(parts[i], StringComparison.Ordinal) + parts[i].IndexOf(label, StringComparison.Ordinal);
                link.Links.Add(start, label.Length, parts[i + 1]);
            }
            link.SetBounds(x, y, w, h);
            // LinkData carries the target passed to Links.Add, so the handler needs no lookup.
            link.LinkClicked += delegate(object s, LinkLabelLinkClickedEventArgs e) { OpenLink(e.Link.LinkData as string); };
            // A tooltip appears only for labels with exactly one link; null clears it for the
            // others.
            tip.SetToolTip(link, parts.Length == 2 ? parts[1] : null);
            Controls.Add(link);
        }

        /// <summary>Öffnet ein Ziel (Web-Adresse oder Ordner); den Protokollordner legt es vorher an,
        /// Fehler werden angezeigt.</summary>
        internal void OpenLink(string target)
        {
            // Null or empty targets are ignored without any message.
            if (string.IsNullOrEmpty(target)) { return; }
            try
            {
                // CreateDirectory does nothing when the folder already exists, so the folder link
                // also opens a folder that was never created before.
                if (target == LogFolder) { Directory.CreateDirectory(target); }
                Open(target);
            }
            catch (Exception ex)
            {
                // Failures from creating the folder or opening the target appear as the exception
                // message with the dialog title as caption; the dialog stays open.
                ShowError(this, ex.Message, Text);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { tip.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
