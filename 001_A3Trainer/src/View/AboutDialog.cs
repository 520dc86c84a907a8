/*
 * Shows a fixed-size modal info box with the program version, a help link and a link to the log
 * folder. The version comes from the assembly's informational-version attribute. AddLink builds
 * each link so that only the target substring of its text is clickable, and it carries the target
 * as link data. A click hands that target to OpenLink, which creates the log folder if needed and
 * passes the target to the shell. Any failure is logged and shown in a warning box instead of
 * escaping the click handler.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AnstossTrainer.Shared;

namespace A3_Trainer.View
{
    /// <summary>Programminformationen: Version, Onlinehilfe, Protokollordner.</summary>
    internal sealed class AboutDialog : Form
    {
        /// <summary>fortlaufende Versionsnummer aus dem Assembly</summary>
        internal static string Version
        {
            get
            {
                // Looks up the informational-version attribute on the assembly that contains this
                // dialog, so the shown version follows the build.
                AssemblyInformationalVersionAttribute attr = (AssemblyInformationalVersionAttribute)
                    Attribute.GetCustomAttribute(typeof(AboutDialog).Assembly, typeof(AssemblyInformationalVersionAttribute));
                return attr.InformationalVersion;
            }
        }

        internal AboutDialog()
        {
            Text = "Über A3-Trainer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = SystemFonts.MessageBoxFont;
            ClientSize = new Size(400, 200);

            // The 12-pixel margin is used on both sides, so the content width is 400 - 24 = 376.
            int left = 12, w = ClientSize.Width - 24;
            Label title = new Label { Name = "TitleLabel", Text = "A3-Trainer", Font = new Font(Font.FontFamily, Font.Size * 1.5f, FontStyle.Bold), AutoSize = false };
            // The title is w - 110 = 266 wide and ends at x = 278, which is exactly where the
            // version label starts (400 - 122).
            title.SetBounds(left, 10, w - 110, 30);
            Label version = new Label { Name = "VersionLabel", Text = "v" + Version, AutoSize = false, TextAlign = ContentAlignment.MiddleRight, ForeColor = SystemColors.GrayText };
            version.SetBounds(ClientSize.Width - 122, 14, 110, 22);
            Label tagline = new Label { Text = "Echtzeit-Speichereditor für Anstoss 3 (Version 1.40).", AutoSize = false };
            tagline.SetBounds(left, 44, w, 36);
            Controls.Add(title); Controls.Add(version); Controls.Add(tagline);

            // For the help link the visible text and the target share the same URL, so the
            // clickable part is the text after the caption.
            AddLink(left, 84, w, 20, "Onlinehilfe: " + MainWindow.HelpUrl, MainWindow.HelpUrl);
            // The link target is the log folder itself, so OpenLink creates it before opening it.
            AddLink(left, 110, w, 36, "Protokoll:\n" + Logger.LogFolder, Logger.LogFolder);

            Button ok = new Button { Name = "OkButton", Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(ClientSize.Width - 102, 160, 90, 28);
            Controls.Add(ok);
            // Using the OK button for both Enter and Esc lets either key close the dialog with
            // DialogResult.OK.
            CancelButton = AcceptButton = ok;
        }

        /// <summary>LinkLabel, dessen Zieltext am Ende des Textes steht.</summary>
        private void AddLink(int x, int y, int w, int h, string text, string target)
        {
            LinkLabel link = new LinkLabel { Text = text, AutoSize = false, AutoEllipsis = true };
            // Only the target part of the text is clickable.
            link.Links.Clear();
            // The start is the target's offset inside the text; for "Protokoll:\n" plus the folder
            // path, the link starts at index 11 and spans the path's length.
            link.Links.Add(text.IndexOf(target, StringComparison.Ordinal), target.Length, target);
            link.SetBounds(x, y, w, h);
            // The target string travels as the link's data, so one handler serves every link.
            link.LinkClicked += delegate(object s, LinkLabelLinkClickedEventArgs e) { OpenLink(e.Link.LinkData as string); };
            Controls.Add(link);
        }

        /// <summary>Öffnet ein Ziel; den Protokollordner legt es vorher an, Fehler werden angezeigt.</summary>
        internal void OpenLink(string target)
        {
            try
            {
                // Only a target that equals Logger.LogFolder gets its directory created;
                // CreateDirectory does nothing if the folder already exists.
                if (target == Logger.LogFolder) { Directory.CreateDirectory(target); }
                // Shell execution lets the system open a folder in the file browser or a web
                // address in the default browser.
                Process.Start(new ProcessStartInfo { FileName = target, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.Error("Link konnte nicht geöffnet werden: " + target, ex);
                // The dialog's own title serves as the caption of the warning box.
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
