using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ELRIRIXPatch {
    /// <summary>Programminformationen: Version und Links zum Projekt, im Farbschema des Hauptfensters.</summary>
    internal sealed class AboutDialog : Form {
        // Not known from 002's code: the project's links. These are the ones 003's AboutDialog
        // shows for the project these programs belong to.
        internal const string GithubUrl = "https://github.com/syvoza/ELRIRIX-Trainer";
        internal const string ForumUrl = "https://forum.example/index.php/topic,4619.0.html";

        /// <summary>Öffnet Links; austauschbar für die Tests.</summary>
        internal static Action<string> Open = target =>
            Process.Start(new ProcessStartInfo { FileName = target, UseShellExecute = true });
        /// <summary>Fehlerdialog als WinForms-MessageBox; austauschbar für die Tests.</summary>
        internal static Action<IWin32Window, string, string> ShowError = (owner, text, caption) =>
            MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

        /// <summary>The version from the assembly's AssemblyInformationalVersionAttribute.</summary>
        internal static string Version {
            get {
                var attr = (AssemblyInformationalVersionAttribute)
                    Attribute.GetCustomAttribute(typeof(AboutDialog).Assembly, typeof(AssemblyInformationalVersionAttribute));
                return attr.InformationalVersion;
            }
        }

        private readonly ToolTip tip = new ToolTip();
        private readonly Theme theme;

        public AboutDialog(Theme theme) {
            this.theme = theme;
            Text = "Über ELRIRIX-Patch";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = SystemFonts.MessageBoxFont;
            ClientSize = new Size(480, 156);
            BackColor = theme.Page;
            ForeColor = theme.Text;

            int left = 12, w = ClientSize.Width - 2 * left;
            var title = new Label { Name = "TitleLabel", Text = "ELRIRIX-Patch", Font = new Font(Font.FontFamily, Font.Size * 1.5f, FontStyle.Bold), AutoSize = false };
            title.SetBounds(left, 10, w - 110, 30);
            var version = new Label { Name = "VersionLabel", Text = "v" + Version, AutoSize = false, TextAlign = ContentAlignment.MiddleRight, ForeColor = theme.GrayText };
            version.SetBounds(ClientSize.Width - 122, 14, 110, 22);
            var tagline = new Label { Text = "Fehlerbehebungen für Anstoss 2 Gold.", AutoSize = false };
            tagline.SetBounds(left, 44, w, 20);
            Controls.Add(title); Controls.Add(version); Controls.Add(tagline);

            AddLink(left, 72, w, 20, "GitHub: " + GithubUrl, GithubUrl, GithubUrl);
            AddLink(left, 94, w, 20, "Mit Unterstützung der Mitglieder des forum.example-Forums.", "forum.example", ForumUrl);

            var ok = new Button { Name = "OkButton", Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(ClientSize.Width - 102, 120, 90, 28);
            theme.Style(ok);
            Controls.Add(ok);
            // The one button answers both Enter and Escape.
            CancelButton = AcceptButton = ok;
        }

        /// <summary>LinkLabel mit (Wort, Ziel)-Paaren; nur die Wörter sind anklickbar.</summary>
        private void AddLink(int x, int y, int w, int h, string text, params string[] parts) {
            var link = new LinkLabel { Text = text, AutoSize = false, AutoEllipsis = true };
            // The light theme's Link is empty and keeps the default link colour.
            if (theme.Link != Color.Empty) link.LinkColor = link.VisitedLinkColor = link.ActiveLinkColor = theme.Link;
            link.Links.Clear();
            for (int i = 0; i < parts.Length; i += 2)
                link.Links.Add(text.IndexOf(parts[i], StringComparison.Ordinal), parts[i].Length, parts[i + 1]);
            link.SetBounds(x, y, w, h);
            link.LinkClicked += (s, e) => OpenLink(e.Link.LinkData as string);
            tip.SetToolTip(link, parts.Length == 2 ? parts[1] : null);
            Controls.Add(link);
        }

        /// <summary>Öffnet eine Web-Adresse; Fehler werden angezeigt.</summary>
        internal void OpenLink(string target) {
            if (string.IsNullOrEmpty(target)) return;
            try {
                Open(target);
            }
            catch (Exception ex) {
                ShowError(this, ex.Message, Text);
            }
        }

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            // Before the first paint, like the main window.
            if (theme.IsDark) Theme.StyleTitleBar(Handle, true);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) tip.Dispose();
            base.Dispose(disposing);
        }
    }
}
