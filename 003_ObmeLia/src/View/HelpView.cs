/*
 * Shows the help pages as tabs built from the HelpDocument loaded from resources. A page with one
 * section gets a single read-only rich text box; a page with several sections gets a nested tab
 * control with one tab per section. Building is deferred until the control first becomes visible
 * or EnsureHelpLoaded is called, and the loaded flag makes it happen once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObmeLia.View
{
    public class HelpView : UserControl
    {
        private bool loaded;
        private IContainer components;
        private TabControl MainTabControl;

        public HelpView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registering with the container ties this control's disposal to the container's.
        /// </summary>
        public HelpView(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>lädt die Hilfetexte einmalig, spätestens beim ersten Anzeigen der Ansicht</summary>
        internal void EnsureHelpLoaded()
        {
            if (loaded) { return; }
            // The flag is set before loading, so if building the tabs throws, no later call tries
            // again.
            loaded = true;
            InitHelpTexts();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Loading happens before the base class raises VisibleChanged, so subscribers already
            // see the filled tabs.
            if (Visible) { EnsureHelpLoaded(); }
            base.OnVisibleChanged(e);
        }

        private void InitHelpTexts()
        {
            foreach (HelpDocument.Page page in HelpDocument.FromResource().Pages)
            {
                TabPage tab = new TabPage(page.Title) { UseVisualStyleBackColor = true, Padding = new Padding(5, 6, 3, 3) };
                if (page.Sections.Count == 1)
                {
                    tab.Controls.Add(NewHelpBox(page.Sections[0].Value));
                }
                else
                {
                    TabControl inner = new TabControl { Dock = DockStyle.Fill };
                    foreach (KeyValuePair<string, string> section in page.Sections)
                    {
                        // A section without a title (null key) uses the page title.
                        TabPage sectionTab = new TabPage(section.Key ?? page.Title) { UseVisualStyleBackColor = true, Padding = new Padding(5, 6, 3, 3) };
                        sectionTab.Controls.Add(NewHelpBox(section.Value));
                        inner.TabPages.Add(sectionTab);
                    }
                    tab.Controls.Add(inner);
                }
                MainTabControl.TabPages.Add(tab);
            }
        }

        private static RichTextBox NewHelpBox(string rtf)
        {
            // Section text is assigned as RTF, so it must be valid RTF; RichTextBox throws an
            // ArgumentException for invalid RTF.
            return new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                BorderStyle = BorderStyle.None,
                BackColor = SystemColors.HighlightText,
                Rtf = rtf,
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the empty outer tab control and the background are set up here; InitHelpTexts adds
        /// the tabs later.
        /// </summary>
        private void InitializeComponent()
        {
            MainTabControl = new TabControl();
            SuspendLayout();
            MainTabControl.Location = new Point(20, 13);
            MainTabControl.Margin = new Padding(0);
            MainTabControl.Name = "MainTabControl";
            MainTabControl.Padding = new Point(4, 3);
            MainTabControl.SelectedIndex = 0;
            MainTabControl.Size = new Size(594, 372);
            MainTabControl.TabIndex = 42;
            BackgroundImage = Properties.Resources.TabControl;
            Controls.Add(MainTabControl);
            Name = "HelpView";
            Size = new Size(630, 423);
            ResumeLayout(false);
        }
    }
}
