/*
 * Shows a window that lists patches as toggle tiles sorted into groups, loads a chosen game folder
 * and writes the checked patches to it. The constructor builds every control from 96-DPI metrics
 * and then fits the window to the screen. LoadFolder reads the installation into install and sets
 * each tile's enabled and checked state from it. After any toggle or load, UpdateApplyButton marks
 * the tiles whose checked state differs from what is applied. ApplyChoice runs GameInstall.Apply
 * on a worker task; Applied then resumes on the UI thread and reloads the folder, while ApplyTheme
 * restyles all controls whenever the theme choice or the Windows colour setting changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ELRIRIXPatch
{
    internal sealed class PatchForm : Form
    {
        /// <summary>
        /// Windows message WM_SETTINGCHANGE, checked in WndProc to follow a change of the system
        /// light or dark setting.
        /// </summary>
        private const int WmSettingChange = 0x001A;

        // Layout bases at 96 DPI.
        private const int ContentWidth96 = 800;
        /// <summary>
        /// Scaled through Px, so at 144 DPI (scale 1.5) this margin becomes 24 pixels.
        /// </summary>
        private const int Margin96 = 16;
        private const int Gap96 = 10;
        private const int TileHeight96 = 70;
        /// <summary>
        /// Smallest width a tile may get; LayOutTiles uses fewer columns rather than narrower
        /// tiles, down to a single column.
        /// </summary>
        private const int MinTileWidth96 = 240;
        private const int MaxColumns = 3;

        /// <summary>
        /// Indexed by (int)ThemeChoice, so the order must match the enum values 0, 1, 2.
        /// </summary>
        internal static readonly string[] ThemeTitles = { "Wie Windows", "Hell", "Dunkel" };
        /// <summary>
        /// Indexed by (int)PatchGroup, so the order must match the enum values; the same index
        /// addresses groups, groupList.Entries and theme.Groups.
        /// </summary>
        internal static readonly string[] GroupTitles = { "Patches", "Balancing", "Texte", "Nur für die GOG-Version", "Erweiterungen" };
        /// <summary>
        /// Top and bottom colours of the banner gradient drawn in OnPaint.
        /// </summary>
        private static readonly Color Grass = Color.FromArgb(27, 122, 69);
        private static readonly Color DarkGrass = Color.FromArgb(12, 77, 42);
        /// <summary>
        /// Fill of the enabled apply button, with its hover and pressed shades; the disabled fill
        /// comes from the theme instead.
        /// </summary>
        private static readonly Color Apply = Color.FromArgb(30, 142, 78);
        private static readonly Color ApplyHover = Color.FromArgb(24, 120, 65);
        private static readonly Color ApplyDown = Color.FromArgb(18, 98, 53);

        private readonly ComboBox folderInput;
        private readonly Button browseButton;
        private readonly Button applyButton;
        private readonly Button closeButton;
        private readonly Label statusLabel;
        private readonly Label progressLabel;
        private readonly BusyIndicator progress;
        /// <summary>
        /// One tile per patch; LoadFolder and UpdateApplyButton walk this map to pair each tile
        /// with its patch.
        /// </summary>
        private readonly Dictionary<Patch, PatchTile> switches = new Dictionary<Patch, PatchTile>();
        /// <summary>
        /// Tiles of each group in enum order; the list index is the group index used by
        /// groupList.Selected.
        /// </summary>
        private readonly List<PatchTile[]> groups = new List<PatchTile[]>();
        private readonly GroupList groupList;
        private readonly TilePanel tilePanel;
        private readonly ToolTip tips = new ToolTip();
        private readonly ContextMenuStrip themeMenu = new ContextMenuStrip { ShowImageMargin = false, ShowCheckMargin = true };
        /// <summary>
        /// Milliseconds the busy indicator stays up at least, even when Apply returns at once.
        /// </summary>
        internal int MinimumBusyTime = 600;
        /// <summary>
        /// These three delegates are fields, so code in the assembly can replace the dialogs and
        /// the restart; the form itself only calls them through these fields.
        /// </summary>
        internal Func<string, string> BrowseFolder;
        internal Func<string, MessageBoxButtons, DialogResult> ShowMessage;
        /// <summary>
        /// The "runas" verb with shell execute asks Windows for elevation; the folder is passed
        /// quoted as the only argument, so a path with spaces stays one argument.
        /// </summary>
        internal Action<string> RestartElevated = folder =>
            Process.Start(new ProcessStartInfo(Application.ExecutablePath, "\"" + folder + "\"") { Verb = "runas", UseShellExecute = true });

        /// <summary>
        /// Ratio of the screen DPI to 96, read once; Px and the banner drawing multiply by it.
        /// </summary>
        private readonly float scale;
        private readonly int bannerHeight;
        private GameInstall install;
        /// <summary>
        /// True while Apply runs; FormClosing reads it to keep the window open until the worker
        /// finishes.
        /// </summary>
        private bool busy;
        private Theme theme;
        /// <summary>
        /// The stored choice, kept apart from theme so a system colour change can resolve "like
        /// Windows" again.
        /// </summary>
        private ThemeChoice themeChoice;

        public PatchForm(List<string> folders)
        {
            Text = "ELRIRIX-Patch";
            StartPosition = FormStartPosition.CenterScreen;
            Font = SystemFonts.MessageBoxFont;
            Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            DoubleBuffered = true;
            ResizeRedraw = true;
            Disposed += delegate { tips.Dispose(); themeMenu.Dispose(); };

            // Screen DPI from a desktop Graphics: 120 DPI gives scale 1.25.
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                scale = graphics.DpiX / 96f;
            // Built first: its preferred width decides the window width.
            groupList = new GroupList { Name = "GroupList", AccessibleName = "Gruppen", Font = Font, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
            // One rail entry per group, built before the tiles because the rail width sets the
            // window width.
            foreach (PatchGroup value in Enum.GetValues(typeof(PatchGroup)))
                groupList.Entries.Add(new GroupEntry { Title = GroupTitles[(int)value] });
            var rail = groupList.GetPreferredSize(Size.Empty);
            // Window width is the rail plus 800 scaled pixels of tile area.
            int width = rail.Width + Px(ContentWidth96);
            int margin = Px(Margin96);
            bannerHeight = Px(60);
            // Height of the bottom button row: a 12 gap, the 30-high buttons and a 14 bottom
            // margin.
            int row = Px(12) + Px(30) + Px(14);
            // Top of the rail and tile panel: banner plus room for the folder row and the status
            // label.
            int top = bannerHeight + Px(84);
            // Provisional size with a 200-pixel tile area; controls are placed against it and
            // their anchors carry them to the final size set near the end of the constructor.
            ClientSize = new Size(width, top + Px(200) + row);

            int y = bannerHeight + Px(14);
            var folderLabel = new Label { Text = "Spielordner:", AutoSize = true, Location = new Point(margin, y + Px(4)) };
            int buttonWidth = Px(120);
            int folderLeft = margin + Px(84);
            // Stretches from after the label to 8 pixels before the browse button; DropDownList
            // allows only the listed folders, which Browse extends.
            folderInput = new ComboBox { Name = "FolderInput", DropDownStyle = ComboBoxStyle.DropDownList, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Location = new Point(folderLeft, y), Width = width - margin - buttonWidth - Px(8) - folderLeft };
            folderInput.Items.AddRange(folders.ToArray());
            browseButton = new Button { Name = "BrowseButton", Text = "Durchsuchen …", UseVisualStyleBackColor = true, Anchor = AnchorStyles.Top | AnchorStyles.Right, Bounds = new Rectangle(width - margin - buttonWidth, y - 1, buttonWidth, folderInput.Height + 2) };
            y += Px(32);
            statusLabel = new Label { Name = "StatusLabel", AutoSize = false, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Location = new Point(margin, y), Size = new Size(width - 2 * margin, Px(34)) };
            Controls.AddRange(new Control[] { folderLabel, folderInput, browseButton, statusLabel });

            // Drawn into the green banner, so light text instead of LinkColor.
            var aboutLink = new LinkLabel
            {
                Name = "AboutLink",
                Text = "Über",
                AutoSize = true,
                BackColor = Color.Transparent,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                LinkColor = Color.White,
                ActiveLinkColor = Color.White,
                VisitedLinkColor = Color.White,
                LinkBehavior = LinkBehavior.HoverUnderline,
            };
            // Placed 80 scaled pixels from the right edge and centred vertically in the banner.
            aboutLink.Location = new Point(width - Px(80) - aboutLink.PreferredWidth, (bannerHeight - aboutLink.PreferredHeight) / 2);
            aboutLink.LinkClicked += delegate { ShowAbout(); };
            tips.SetToolTip(aboutLink, "Version und Links zum Projekt");
            Controls.Add(aboutLink);

            // Just to its left, same look; opens a menu of the three choices.
            var themeLink = new LinkLabel
            {
                Name = "ThemeLink",
                Text = "Darstellung",
                AutoSize = true,
                BackColor = Color.Transparent,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                LinkColor = Color.White,
                ActiveLinkColor = Color.White,
                VisitedLinkColor = Color.White,
                LinkBehavior = LinkBehavior.HoverUnderline,
            };
            // Same top as the about link and 16 scaled pixels to its left.
            themeLink.Location = new Point(aboutLink.Left - Px(16) - themeLink.PreferredWidth, aboutLink.Top);
            foreach (ThemeChoice choice in Enum.GetValues(typeof(ThemeChoice)))
                themeMenu.Items.Add(new ToolStripMenuItem(ThemeTitles[(int)choice], null, delegate { ChooseTheme(choice); }) { Name = choice + "Theme" });
            // Opens the menu just below the link.
            themeLink.LinkClicked += delegate { themeMenu.Show(themeLink, 0, themeLink.Height); };
            tips.SetToolTip(themeLink, "Hell, dunkel oder wie Windows");
            Controls.Add(themeLink);

            // The rail fills the height between the status area and the button row.
            groupList.Bounds = new Rectangle(0, top, rail.Width, ClientSize.Height - top - row);

            // Starts right of the rail and takes the rest of the width; AutoScrollMargin leaves 16
            // scaled pixels below the last tile when scrolled.
            tilePanel = new TilePanel { Name = "TilePanel", AutoScroll = true, AutoScrollMargin = new Size(0, Px(16)), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, Bounds = new Rectangle(rail.Width, top, width - rail.Width, ClientSize.Height - top - row) };
            foreach (PatchGroup group in Enum.GetValues(typeof(PatchGroup)))
            {
                var tiles = new List<PatchTile>();
                // Patches keep their order from Patch.All within each group.
                foreach (Patch patch in Patch.All.Where(p => p.Group == group))
                {
                    var tile = new PatchTile
                    {
                        Name = patch.GetType().Name + "Input",
                        Title = patch.Title,
                        Text = patch.Name,
                        AccessibleName = patch.Title,
                        AccessibleDescription = patch.Name,
                    };
                    // A toggle clears a shown "done" message and recounts pending changes.
                    tile.CheckedChanged += delegate { ShowProgress(BusyState.Idle); UpdateApplyButton(); };
                    tips.SetToolTip(tile, patch.Name);
                    switches[patch] = tile;
                    tilePanel.Controls.Add(tile);
                    tiles.Add(tile);
                }
                groups.Add(tiles.ToArray());
            }
            // The panel calls this on every layout pass, so tiles rewrap whenever the panel is
            // resized.
            tilePanel.Arrange = ArrangeTiles;
            groupList.SelectedChanged += delegate { ShowGroup(); };
            Controls.Add(groupList);
            Controls.Add(tilePanel);

            y = tilePanel.Bottom + Px(12);
            int closeWidth = Px(100);
            int applyWidth = Px(140);
            closeButton = new Button { Name = "CloseButton", Text = "Schließen", DialogResult = DialogResult.Cancel, UseVisualStyleBackColor = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Bounds = new Rectangle(width - margin - closeWidth, y, closeWidth, Px(30)) };
            applyButton = new Button
            {
                Name = "ApplyButton",
                Text = "Übernehmen",
                FlatStyle = FlatStyle.Flat,
                BackColor = Apply,
                ForeColor = Color.White,
                Font = new Font(Font, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Bounds = new Rectangle(closeButton.Left - Px(8) - applyWidth, y, applyWidth, Px(30)),
            };
            applyButton.FlatAppearance.BorderSize = 0;
            applyButton.FlatAppearance.MouseOverBackColor = ApplyHover;
            applyButton.FlatAppearance.MouseDownBackColor = ApplyDown;
            // A flat button keeps its BackColor when disabled, so the colour is switched here to
            // show the state.
            applyButton.EnabledChanged += delegate { applyButton.BackColor = applyButton.Enabled ? Apply : theme.ApplyDisabled; };
            // Sits at the left of the button row, level with the buttons.
            progress = new BusyIndicator { Name = "Progress", Anchor = AnchorStyles.Bottom | AnchorStyles.Left, Location = new Point(margin, y + Px(5)), Size = new Size(Px(20), Px(20)) };
            progressLabel = new Label { Name = "ProgressLabel", AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left, Location = new Point(margin + Px(28), y + Px(8)) };
            Controls.AddRange(new Control[] { progress, progressLabel, applyButton, closeButton });
            // Escape presses the close button, which closes the form through its click handler.
            CancelButton = closeButton;

            // Applied before the handle exists; OnHandleCreated and the HandleCreated handlers do
            // the native styling later.
            themeChoice = Theme.LoadChoice();
            ApplyTheme(Theme.For(themeChoice));

            // Fit the window to the working area minus the borders.
            var area = Screen.FromPoint(Cursor.Position).WorkingArea;
            // Border and title bar size, the difference between window and client size.
            Size chrome = SizeFromClientSize(Size.Empty);
            // Height of the tallest group laid out at full panel width, but at least the rail
            // height; this pass also sets tile bounds, which ShowGroup redoes for the shown group.
            int tileHeight = Math.Max(rail.Height, groups.Max(tiles => LayOutTiles(tiles, width - rail.Width)));
            // At 96 DPI, 272 is one 240-wide tile plus two 16 margins, so the minimum width still
            // fits one column beside a scroll bar.
            MinimumSize = SizeFromClientSize(new Size(rail.Width + Px(272) + SystemInformation.VerticalScrollBarWidth, top + Math.Max(rail.Height, Px(120)) + row));
            // Ends up as large as the content needs, but never larger than the working area of the
            // screen under the cursor.
            ClientSize = new Size(Math.Min(width, area.Width - chrome.Width), Math.Min(top + tileHeight + row, area.Height - chrome.Height));

            // Shows only the selected group and lays it out at the final size.
            ShowGroup();

            BrowseFolder = start =>
            {
                // A null start folder becomes an empty path; the dialog returns null when
                // cancelled.
                using (var dialog = new FolderBrowserDialog { Description = "Ordner von Anstoss 2 Gold", SelectedPath = start ?? "" })
                    return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
            };
            // OK-only messages carry a warning icon; Yes/No questions carry a question icon.
            ShowMessage = (text, buttons) => MessageBox.Show(this, text, Text, buttons, buttons == MessageBoxButtons.OK ? MessageBoxIcon.Warning : MessageBoxIcon.Question);

            // Handlers are wired only after sizing and theming, so the load below is the first
            // LoadFolder call.
            folderInput.SelectedIndexChanged += delegate { LoadFolder(); };
            // A dark theme styles the list as soon as its handle exists.
            folderInput.HandleCreated += delegate { if (theme.IsDark) StyleFolderInput(); };
            browseButton.Click += delegate { Browse(); };
            applyButton.Click += delegate { ApplyChoice(); };
            closeButton.Click += delegate { Close(); };
            // Covers every way of closing, including the title bar button and Alt+F4.
            FormClosing += (sender, e) => e.Cancel = busy;

            // Selecting index 0 fires SelectedIndexChanged and so loads that folder; with no
            // folders, LoadFolder runs directly and shows the empty state.
            if (folders.Count > 0) folderInput.SelectedIndex = 0; else LoadFolder();
        }

        internal GameInstall Install { get { return install; } }
        internal bool Busy { get { return busy; } }
        internal Theme Theme { get { return theme; } }
        internal ContextMenuStrip ThemeMenu { get { return themeMenu; } }

        /// <summary>
        /// Saves the choice before applying it, and keeps it in themeChoice for later system colour
        /// changes.
        /// </summary>
        internal void ChooseTheme(ThemeChoice choice)
        {
            themeChoice = choice;
            Theme.SaveChoice(choice);
            ApplyTheme(Theme.For(choice));
        }

        private void ApplyTheme(Theme theme)
        {
            // Set first, because StyleFolderInput and the apply button's EnabledChanged handler
            // read this field.
            this.theme = theme;
            BackColor = theme.Page;
            ForeColor = theme.Text;
            theme.Style(folderInput);
            theme.Style(browseButton);
            theme.Style(closeButton);
            applyButton.BackColor = applyButton.Enabled ? Apply : theme.ApplyDisabled;
            // Each rail entry and each of its group's tiles share the accent at the same index of
            // theme.Groups.
            for (int section = 0; section < groups.Count; section++)
            {
                groupList.Entries[section].Accent = theme.Groups[section];
                foreach (PatchTile tile in groups[section])
                {
                    tile.Accent = theme.Groups[section];
                    tile.Theme = theme;
                }
            }
            groupList.Theme = theme;
            progress.Theme = theme;
            theme.Style(themeMenu);
            foreach (ToolStripMenuItem item in themeMenu.Items)
                item.Checked = item.Name == themeChoice + "Theme";
            tilePanel.Dark = theme.IsDark;
            // Native styling needs a window handle; without one, the HandleCreated handlers apply
            // it later.
            if (folderInput.IsHandleCreated) StyleFolderInput();
            if (IsHandleCreated) Theme.StyleTitleBar(Handle, theme.IsDark);
            // Repaints the form and every child, including the banner and the separator line.
            Invalidate(true);
        }

        private void StyleFolderInput()
        {
            Theme.StyleNative(folderInput.Handle, theme.IsDark, Theme.DarkComboBox);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Before the first paint, or the title bar flashes light.
            if (theme.IsDark) Theme.StyleTitleBar(Handle, true);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Reacts only to the broadcast whose lParam string is "ImmersiveColorSet", which
            // Windows sends when its colour mode changes; the stored choice is resolved again.
            if (m.Msg == WmSettingChange && Marshal.PtrToStringUni(m.LParam) == "ImmersiveColorSet")
                ApplyTheme(Theme.For(themeChoice));
        }

        private void LoadFolder()
        {
            // Clears any "done" message from an earlier apply.
            ShowProgress(BusyState.Idle);
            string folder = folderInput.SelectedItem as string;
            try
            {
                // No selected item means no installation, which disables every tile below.
                install = folder == null ? null : GameInstall.Detect(folder);
                statusLabel.Text = StatusText(install);
            }
            catch (Exception error) when (error is IOException || error is UnauthorizedAccessException)
            {
                // Unreadable start folder: show an empty installation instead of crashing.
                install = null;
                statusLabel.Text = error.Message;
            }
            // A tile is enabled only if the installation can take its patch, and checked only if
            // that patch is already applied; setting Checked may fire CheckedChanged and recount.
            foreach (KeyValuePair<Patch, PatchTile> pair in switches)
            {
                // With install null, every tile ends up disabled and unchecked.
                pair.Value.Enabled = install != null && install.CanApply(pair.Key);
                pair.Value.Checked = install != null && install.IsApplied(pair.Key);
            }
            UpdateApplyButton();
        }

        private void UpdateApplyButton()
        {
            int pending = 0;
            foreach (KeyValuePair<Patch, PatchTile> pair in switches)
            {
                // Pending means the tile's wish differs from disk; for example, checking two
                // unapplied patches gives 2 and the caption "Übernehmen (2)".
                pair.Value.Pending = install != null && pair.Value.Enabled && pair.Value.Checked != install.IsApplied(pair.Key);
                if (pair.Value.Pending) pending++;
            }
            // Also enabled with no pending change when the installed DLL is outdated and at least
            // one tile is checked, so Apply can replace the DLL.
            applyButton.Enabled = pending > 0 || (install != null && install.DllOutdated && switches.Values.Any(tile => tile.Checked));
            applyButton.Text = pending > 0 ? string.Format("Übernehmen ({0})", pending) : "Übernehmen";
            // Each rail entry shows how many of its tiles are checked, whether any is pending, and
            // is enabled if any tile is.
            for (int section = 0; section < groups.Count; section++)
            {
                GroupEntry entry = groupList.Entries[section];
                entry.On = groups[section].Count(tile => tile.Checked);
                entry.Pending = groups[section].Any(tile => tile.Pending);
                entry.Enabled = groups[section].Any(tile => tile.Enabled);
            }
            groupList.Invalidate();
        }

        internal GroupList Groups { get { return groupList; } }

        private void ShowGroup()
        {
            // All tiles live in one panel; only the selected group's tiles stay visible.
            for (int section = 0; section < groups.Count; section++)
                foreach (PatchTile tile in groups[section])
                    tile.Visible = section == groupList.Selected;
            // The panel keeps its scroll position; each group starts at the top.
            tilePanel.AutoScrollPosition = Point.Empty;
            // Triggers OnLayout of the panel and so ArrangeTiles for the newly shown group.
            tilePanel.PerformLayout();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+Tab gives 1, Ctrl+Shift+Tab gives -1, any other key 0.
            int step = keyData == (Keys.Tab | Keys.Shift | Keys.Control) ? -1
                     : keyData == (Keys.Tab | Keys.Control) ? 1 : 0;
            if (step == 0) return base.ProcessCmdKey(ref msg, keyData);
            // Returning true consumes the key, so Ctrl+Tab moves between groups and not the focus.
            groupList.Cycle(step);
            return true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            int width = ClientSize.Width;
            int height = bannerHeight;
            // Stripes are 36 scaled pixels wide with a gap of the same width, one every 72.
            int stripe = Px(36);
            using (var gradient = new LinearGradientBrush(new Rectangle(0, 0, width, height), Grass, DarkGrass, LinearGradientMode.Vertical))
                graphics.FillRectangle(gradient, 0, 0, width, height);
            // Faint stripes, like a mown pitch.
            using (Brush stripes = new SolidBrush(Color.FromArgb(16, Color.White)))
                for (int x = 0; x < width; x += 2 * stripe)
                    graphics.FillRectangle(stripes, x, 0, stripe, height);
            // Halfway line, center circle, center spot, penalty and goal areas.
            using (var lines = new Pen(Color.FromArgb(80, Color.White), 1.5f * scale))
            {
                // The halfway line sits at 68 percent of the width, with a circle of radius 42
                // percent of the banner height around its midpoint.
                float touchline = width * 0.68f;
                float ring = height * 0.42f;
                float center = height / 2f;
                graphics.DrawLine(lines, touchline, 0, touchline, height);
                graphics.DrawEllipse(lines, touchline - ring, center - ring, 2 * ring, 2 * ring);
                graphics.FillEllipse(Brushes.White, touchline - 2 * scale, center - 2 * scale, 4 * scale, 4 * scale);
                // Both areas begin left of the right edge and run 16 scaled pixels past it, so
                // only three sides of each show, like areas at a goal line.
                graphics.DrawRectangle(lines, width - Px(64), height * 0.12f, Px(80), height * 0.76f);
                graphics.DrawRectangle(lines, width - Px(24), height * 0.32f, Px(40), height * 0.36f);
            }
            using (var heading = new Font(Font.FontFamily, Font.SizeInPoints * 1.6f, FontStyle.Bold))
                TextRenderer.DrawText(graphics, "ELRIRIX-Patch", heading, new Point(Px(14), Px(7)), Color.White);
            TextRenderer.DrawText(graphics, "Fehlerbehebungen für Anstoss 2 Gold", Font, new Point(Px(17), Px(36)), Color.FromArgb(212, 238, 221));
            // Separator between the tile area and the button row, at the panel's bottom edge.
            using (var line = new Pen(theme.Line))
                graphics.DrawLine(line, 0, tilePanel.Bottom, width, tilePanel.Bottom);
        }

        // Run on every layout of the panel: tiles wrap into as many columns as
        // the width allows and overflow scrolls.
        private void ArrangeTiles()
        {
            // Only the selected group's tiles are laid out on each pass.
            PatchTile[] tiles = groups[groupList.Selected];
            // Pick the width whose height does not need a bar, then lay out for it.
            if (LayOutTiles(tiles, tilePanel.Width) > tilePanel.Height)
                LayOutTiles(tiles, tilePanel.Width - SystemInformation.VerticalScrollBarWidth);
        }

        // Wraps the tiles into columns for the given client width and returns
        // the content height.
        private int LayOutTiles(PatchTile[] tiles, int width)
        {
            int margin = Px(Margin96);
            int gap = Px(Gap96);
            int tileHeight = Px(TileHeight96);
            // At 96 DPI, width 800 gives (800 - 32 + 10) / 250 = 3 columns and width 520 gives 1;
            // the result is clamped to 1..3.
            int columns = Math.Max(1, Math.Min(MaxColumns, (width - 2 * margin + gap) / (Px(MinTileWidth96) + gap)));
            // With 3 columns at width 800, each tile is (800 - 32 - 20) / 3 = 249 pixels wide.
            int tileWidth = (width - 2 * margin - (columns - 1) * gap) / columns;
            // AutoScrollPosition.Y is zero or negative when scrolled, and adding it places the
            // tiles in scrolled coordinates.
            int scrollY = tilePanel.AutoScrollPosition.Y;
            int y = Px(4);
            for (int start = 0; start < tiles.Length; start += columns)
            {
                PatchTile[] row = tiles.Skip(start).Take(columns).ToArray();
                // A row is as tall as its tallest tile wants at that width, but at least 70 scaled
                // pixels.
                int rowHeight = Math.Max(tileHeight, row.Max(tile => tile.GetPreferredSize(new Size(tileWidth, 0)).Height));
                for (int column = 0; column < row.Length; column++)
                    row[column].Bounds = new Rectangle(margin + column * (tileWidth + gap), y + scrollY, tileWidth, rowHeight);
                y += rowHeight + gap;
            }
            // y already holds the gap after the last row; an empty group returns 4 + 6 scaled
            // pixels.
            return y + Px(6);
        }

        // Design metrics are meant at 96 DPI; size and position follow Windows.
        private int Px(int pixels) { return (int)Math.Round(pixels * scale); }

        internal static string StatusText(GameInstall install)
        {
            // A null installation means no game folder was found.
            if (install == null) return "Kein Spielordner gefunden.";
            string game = Path.GetFileName(install.ExePath);
            // Exe kind patches the game file itself; Dll kind works through msvfw32.dll, split
            // into a foreign DLL, an outdated DLL and a current one; any other kind is reported as
            // an unknown game.
            switch (install.Kind)
            {
                case PatchKind.Exe: return game + @" wird direkt gepatcht.";
                case PatchKind.Dll:
                    if (install.ForeignDll)
                        return game + @" ist gepackt, aber die msvfw32.dll im Ordner gehört nicht zu ELRIRIX-Patch.";
                    return game + (install.DllOutdated
                        ? @" ist gepackt. Die msvfw32.dll im Ordner stammt von einer anderen Version von ELRIRIX-Patch; „Übernehmen“ ersetzt sie."
                        : @" ist gepackt: Die Patches wirken über die msvfw32.dll ab dem Spielstart.");
                default: return @"Kein bekanntes Anstoss 2 Gold in diesem Ordner.";
            }
        }

        private void Browse()
        {
            // The current folder seeds the dialog; null means the dialog was cancelled.
            string folder = BrowseFolder(folderInput.SelectedItem as string);
            if (folder == null) return;
            // Normalised so that choosing a folder already in the list selects that entry instead
            // of adding a duplicate. A drive's root keeps its backslash: "C:" alone is the current
            // folder on that drive.
            folder = Path.GetFullPath(folder);
            // "D:\Games\" becomes "D:\Games", while "C:\" keeps its backslash.
            if (folder != Path.GetPathRoot(folder)) folder = folder.TrimEnd('\\');
            int index = folderInput.FindStringExact(folder);
            // Items.Add returns the new item's index, so either branch leaves a valid index for
            // the selection.
            if (index < 0) index = folderInput.Items.Add(folder);
            // Selecting may already fire LoadFolder; the explicit call also covers reselecting the
            // same index, which fires no event.
            folderInput.SelectedIndex = index;
            LoadFolder();
        }

        private void ApplyChoice()
        {
            // Checked on the UI thread before anything becomes busy, so nothing needs undoing.
            if (GameInstall.IsGameRunning(install.Folder))
            {
                ShowMessage("Bitte zuerst das Spiel beenden.", MessageBoxButtons.OK);
                return;
            }
            // The installation, the checked patches and the minimum time are captured here,
            // because the worker must not read controls or fields that LoadFolder may replace.
            GameInstall target = install;
            var chosen = switches.Where(s => s.Value.Checked).Select(s => s.Key).ToList();
            int minimum = MinimumBusyTime;
            SetBusy(true);
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var stopwatch = Stopwatch.StartNew();
                try { target.Apply(chosen); }
                finally
                {
                    // The file work can be instant; keep the indicator visible briefly.
                    System.Threading.Thread.Sleep(Math.Max(0, minimum - (int)stopwatch.ElapsedMilliseconds));
                }
            })
            .ContinueWith(Applied, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Applied(System.Threading.Tasks.Task work)
        {
            // SetBusy(false) re-enables only the folder controls and the close button; the tiles
            // and the apply button come back through LoadFolder below.
            SetBusy(false);
            // A faulted task wraps the exception in an AggregateException; its inner exception is
            // the one from Apply, and it is null on success.
            Exception error = work.Exception?.InnerException;
            if (error is UnauthorizedAccessException)
            {
                if (ShowMessage("Für diesen Ordner fehlen die Schreibrechte. Als Administrator neu starten?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    Elevate();
            }
            else if (error != null)
            {
                // An Apply that failed halfway still wrote part of the files;
                // disclose and refresh below instead of hiding that.
                ShowMessage(error.Message, MessageBoxButtons.OK);
            }
            // Elevate may have closed the form.
            if (IsDisposed) return;
            // Rereads the installation so the tiles show what is now on disk, including a partial
            // write.
            LoadFolder();
            // Comes after LoadFolder because LoadFolder resets the indicator to idle.
            if (error == null) ShowProgress(BusyState.Done);
        }

        private void SetBusy(bool on)
        {
            busy = on;
            UseWaitCursor = on;
            // Tiles and the apply button are not re-enabled here when turning off; LoadFolder
            // decides their state from the installation.
            folderInput.Enabled = browseButton.Enabled = closeButton.Enabled = !on;
            if (on)
            {
                foreach (PatchTile tile in switches.Values) tile.Enabled = false;
                applyButton.Enabled = false;
            }
            ShowProgress(on ? BusyState.Busy : BusyState.Idle);
        }

        private void ShowProgress(BusyState state)
        {
            progress.State = state;
            progressLabel.Text = state == BusyState.Busy ? "Änderungen werden übernommen …"
                               : state == BusyState.Done ? "Änderungen übernommen."
                               : "";
        }

        internal void ShowAbout()
        {
            using (var dialog = new AboutDialog(theme))
                dialog.ShowDialog(this);
        }

        private void Elevate()
        {
            try
            {
                // Close succeeds because busy is already false here; if the prompt throws, the
                // form stays open.
                RestartElevated(install.Folder);
                Close();
            }
            catch (System.ComponentModel.Win32Exception) { /* declined the UAC prompt */ }
        }

        // Scrolling host for the tiles; lays them out on every layout pass.
        private sealed class TilePanel : Panel
        {
            /// <summary>
            /// Remembered so a handle created later still gets dark scroll bars.
            /// </summary>
            private bool dark;
            public Action Arrange;

            public TilePanel()
            {
                DoubleBuffered = true;
                ResizeRedraw = true;
            }

            public bool Dark
            {
                set
                {
                    dark = value;
                    // Restyles the scroll bars at once when the handle already exists; otherwise
                    // OnHandleCreated applies the stored value.
                    if (IsHandleCreated) ELRIRIXPatch.Theme.StyleNative(Handle, value, ELRIRIXPatch.Theme.DarkScrollBars);
                }
            }

            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);
                if (dark) ELRIRIXPatch.Theme.StyleNative(Handle, true, ELRIRIXPatch.Theme.DarkScrollBars);
            }

            protected override void OnLayout(LayoutEventArgs levent)
            {
                // Tiles are placed before the base pass, so that pass sets the AutoScroll range
                // from their new bounds.
                Arrange?.Invoke();
                base.OnLayout(levent);
            }
        }
    }
}
