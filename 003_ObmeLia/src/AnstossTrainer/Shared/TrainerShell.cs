using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace AnstossTrainer.Shared
{
    public class TrainerShell : Form
    {
        private readonly Dictionary<UserControl, ViewScaler> scalers = new Dictionary<UserControl, ViewScaler>();
        private SizeF windowScale = new SizeF(1, 1);
        /// <summary>
        /// Entries pair a screen key with the action that shows it. historyPosition -1 means the
        /// history is empty.
        /// </summary>
        private readonly List<KeyValuePair<string, Action>> history = new List<KeyValuePair<string, Action>>();
        private int historyPosition = -1;

        private bool shutDown;
        internal bool ShutDown { get { return shutDown; } private set { shutDown = value; } }

        private Control contentHost;
        private UserControl current;
        private string windowTitle;

        private bool layoutReady;

        private ToolStripItem backButton;
        private ToolStripItem forwardButton;

        protected void InitShell(Control contentHost, ThreadStart observe)
        {
            this.contentHost = contentHost;
            this.windowTitle = Text;
            // ShutDown turns true once the window has closed; a cancelled closing keeps observing.
            FormClosed += (s, e) => shutDown = true;
            // A new Thread is a foreground thread by default, so the process stays alive until
            // observe returns.
            Load += (s, e) => new Thread(observe).Start();
            Load += (s, e) => EnableScaling();
            this.contentHost.Resize += (s, e) => ScaleCurrentScreen();
            Disposed += (s, e) =>
            {
                foreach (var scaler in scalers.Values)
                    scaler.Dispose();
                scalers.Clear();
            };
        }

        protected void EnableScaling()
        {
            // The window can never be shrunk below its size at load. Until layoutReady is set,
            // Resize events scale nothing.
            MinimumSize = Size;
            layoutReady = true;
            ScaleCurrentScreen();
        }

        private void ScaleCurrentScreen()
        {
            if (!layoutReady || current == null)
                return;
            ViewScaler scaler;
            if (!scalers.TryGetValue(current, out scaler))
            {
                // The view is laid out before its scaler is built from it. Each view gets one
                // scaler, which is reused on later resizes.
                current.PerformLayout();
                scaler = new ViewScaler(current, DesignScale(current));
                scalers[current] = scaler;
            }
            scaler.ScaleTo(contentHost.ClientSize);
        }

        internal SizeF DesignScale(UserControl view)
        {
            // Views that scale themselves by font or DPI get 1. All others get the accumulated
            // window scale.
            return view.AutoScaleMode != AutoScaleMode.Font && view.AutoScaleMode != AutoScaleMode.Dpi
                ? windowScale
                : new SizeF(1, 1);
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // Factors multiply, so 1.25 and then 1.2 give 1.5.
            windowScale = new SizeF(windowScale.Width * factor.Width, windowScale.Height * factor.Height);
            base.ScaleControl(factor, specified);
        }

        protected void ShowPlaceholder(Control placeholder, string title = null)
        {
            contentHost.SuspendLayout();
            contentHost.Controls.Clear();
            contentHost.Controls.Add(placeholder);
            // With current null, resizing no longer scales anything until the next ShowScreen.
            current = null;
            contentHost.ResumeLayout();
            Text = windowTitle + (title == null ? "" : " :: " + title);
        }

        internal bool CanGoBack { get { return historyPosition > 0; } }
        internal bool CanGoForward { get { return historyPosition < history.Count - 1; } }

        protected void AddNavigationButtons(MenuStrip menu)
        {
            backButton = new ToolStripMenuItem("◀") { Name = "backToolStripMenuItem", ToolTipText = "Zurück (Alt+Links)" };
            backButton.Click += (s, e) => GoBack();
            forwardButton = new ToolStripMenuItem("▶") { Name = "forwardToolStripMenuItem", ToolTipText = "Vor (Alt+Rechts)" };
            forwardButton.Click += (s, e) => GoForward();
            menu.Items.Insert(0, forwardButton);
            menu.Items.Insert(0, backButton);
            menu.ShowItemToolTips = true;
            UpdateNavigationButtons();
        }

        protected void Navigate(string key, Action show)
        {
            // Showing comes before recording. Replays through GoTo run only the stored action, so
            // they add no entry.
            show();
            RecordNavigation(key, show);
        }

        protected void RecordNavigation(string key, Action show)
        {
            // Revisiting the current key replaces its action and keeps forward entries.
            if (historyPosition >= 0 && history[historyPosition].Key == key)
            {
                history[historyPosition] = new KeyValuePair<string, Action>(key, show);
                return;
            }
            // A new key drops everything ahead. For example, with 4 entries at position 1, entries
            // 2 and 3 go and the new one lands at position 2.
            history.RemoveRange(historyPosition + 1, history.Count - historyPosition - 1);
            history.Add(new KeyValuePair<string, Action>(key, show));
            historyPosition = history.Count - 1;
            UpdateNavigationButtons();
        }

        internal bool GoBack() { return GoTo(historyPosition - 1); }
        internal bool GoForward() { return GoTo(historyPosition + 1); }

        private bool GoTo(int position)
        {
            if (position < 0 || position >= history.Count)
                return false;
            // The position moves before the action runs, so a RecordNavigation inside it with the
            // same key only replaces that entry.
            historyPosition = position;
            UpdateNavigationButtons();
            history[position].Value();
            return true;
        }

        private void UpdateNavigationButtons()
        {
            if (backButton != null) backButton.Enabled = CanGoBack;
            if (forwardButton != null) forwardButton.Enabled = CanGoForward;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Once the buttons exist, Alt+Left and Alt+Right are always consumed, even when no
            // step is possible.
            if (backButton != null && keyData == (Keys.Left | Keys.Alt))
            {
                GoBack();
                return true;
            }
            if (forwardButton != null && keyData == (Keys.Right | Keys.Alt))
            {
                GoForward();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected void ShowScreen(UserControl userControl, string title = null)
        {
            // Re-showing the current control skips reloading and rescaling. Only the title
            // changes.
            if (current != userControl)
            {
                contentHost.SuspendLayout();
                contentHost.Controls.Clear();
                contentHost.Controls.Add(userControl);
                current = userControl;
                contentHost.ResumeLayout();
                ScaleCurrentScreen();
            }
            Text = windowTitle + (title == null ? "" : " :: " + title);
        }
    }
}
