using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AnstossTrainer.Shared
{
    // Scales a control tree's bounds, fonts, list columns and rich text zoom to a new size.
    sealed class ViewScaler : IDisposable
    {
        private const int WM_SETREDRAW = 0x000B;
        private const float FontStep = 0.25f;
        private readonly Control root;
        private readonly Size baseSize;
        private readonly SizeF designScale;
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private readonly HashSet<Control> tracked = new HashSet<Control>();
        private readonly Dictionary<Control, Rectangle> baseBounds = new Dictionary<Control, Rectangle>();
        private readonly Dictionary<Control, Font> baseFonts = new Dictionary<Control, Font>();
        private readonly Dictionary<ColumnHeader, int> baseColumnWidths = new Dictionary<ColumnHeader, int>();
        private readonly List<RichTextBox> richTextBoxes = new List<RichTextBox>();
        private readonly List<ScrollableControl> scrollables = new List<ScrollableControl>();
        private Dictionary<Font, Font> scaledFonts = new Dictionary<Font, Font>();

        internal float ScaleX { get; private set; } = 1f;
        internal float ScaleY { get; private set; } = 1f;
        /// <summary>
        /// The smaller axis ratio is used so text fits both ways. The design scale divides it out:
        /// at designScale 2 and ScaleX 2, the font keeps its size.
        /// </summary>
        internal float FontScale => Math.Min(ScaleX / designScale.Width, ScaleY / designScale.Height);

        internal ViewScaler(Control root)
            : this(root, new SizeF(1f, 1f)) { }

        internal ViewScaler(Control root, SizeF designScale)
        {
            this.root = root;
            baseSize = root.Size;
            this.designScale = designScale.Width > 0f && designScale.Height > 0f ? designScale : new SizeF(1f, 1f);
            // Built-in auto scaling would compound with this class's scaling.
            if (root as ContainerControl != null) (root as ContainerControl).AutoScaleMode = AutoScaleMode.None;

            // The root font is always recorded so children that inherit it scale with it.
            baseFonts[root] = root.Font;
            // A scrolled root is reset like any other scrollable, so its children are not placed
            // in unscrolled coordinates while it stays scrolled.
            var scrollableRoot = root as ScrollableControl;
            if (scrollableRoot != null && scrollableRoot.AutoScroll) scrollables.Add(scrollableRoot);
            this.root.ControlAdded += OnControlAdded;
            this.root.ControlRemoved += OnControlRemoved;
            foreach (Control child in root.Controls) Track(child);
        }

        internal void ScaleTo(Size size)
        {
            if (baseSize.Width <= 0 || baseSize.Height <= 0 || size.Width <= 0 || size.Height <= 0) return;
            float oldScaleX = ScaleX;
            float oldScaleY = ScaleY;
            ScaleX = size.Width / (float)baseSize.Width;
            ScaleY = size.Height / (float)baseSize.Height;
            bool paint = root.IsHandleCreated;
            // WM_SETREDRAW with wParam 0 stops painting while every control moves; it is turned
            // back on and the tree repainted in the finally block, even if scaling throws.
            if (paint) SendMessage(root.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
            var retainedScroll = new List<Point>();
            // Scroll to the origin first so the scaled base bounds land in unscrolled client
            // coordinates.
            foreach (ScrollableControl scrollable in scrollables)
            {
                retainedScroll.Add(scrollable.AutoScrollPosition);
                scrollable.AutoScrollPosition = Point.Empty;
            }
            root.SuspendLayout();
            try
            {
                var richTextBoxState = new List<KeyValuePair<RichTextBox, string>>();
                var sourceFonts = new List<Font>();
                foreach (var richTextBox in richTextBoxes)
                {
                    // Assigning a new Font reformats a RichTextBox's content, so its RTF is saved
                    // here and restored below only where the font actually changed.
                    richTextBoxState.Add(new KeyValuePair<RichTextBox, string>(richTextBox, richTextBox.Rtf));
                    sourceFonts.Add(richTextBox.Font);
                }
                ApplyFonts();
                for (int i = 0; i < richTextBoxState.Count; i++)
                    if (richTextBoxState[i].Key.Font != sourceFonts[i]) richTextBoxState[i].Key.Rtf = richTextBoxState[i].Value;
                // Always scaling from the recorded design bounds keeps rounding from building up
                // over repeated resizes.
                foreach (var pair in baseBounds) pair.Key.Bounds = ScaleRectangle(pair.Value);
                foreach (var pair in baseColumnWidths) pair.Key.Width = (int)Math.Round(pair.Value * ScaleX);
                foreach (RichTextBox richTextBox in richTextBoxes) ApplyZoom(richTextBox);
                root.Size = size;
            }
            finally
            {
                root.ResumeLayout();
                // AutoScrollPosition reads back negative but is set with positive values, hence
                // the negation. The offset is rescaled from the old scale: -100 at 1.0 becomes 150
                // at 1.5.
                for (int i = 0; i < retainedScroll.Count; i++)
                    scrollables[i].AutoScrollPosition = new Point(
                        (int)Math.Round(-retainedScroll[i].X * ScaleX / oldScaleX),
                        (int)Math.Round(-retainedScroll[i].Y * ScaleY / oldScaleY));
                if (paint)
                {
                    SendMessage(root.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
                    root.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Edges are scaled rather than the size, so controls sharing an edge stay touching: Left
        /// 10 and Right 30 at 1.5 become 15 and 45.
        /// </summary>
        private Rectangle ScaleRectangle(Rectangle bounds)
        {
            int left = (int)Math.Round(bounds.Left * ScaleX);
            int top = (int)Math.Round(bounds.Top * ScaleY);
            int right = (int)Math.Round(bounds.Right * ScaleX);
            int bottom = (int)Math.Round(bounds.Bottom * ScaleY);
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        public void Dispose()
        {
            root.ControlAdded -= OnControlAdded;
            root.ControlRemoved -= OnControlRemoved;
            // Copied because Untrack removes entries from tracked. Untrack gives each control its
            // design font back, and the root gets its own here, so no control keeps a scaled font
            // that is disposed below.
            foreach (Control control in new List<Control>(tracked)) Untrack(control);
            root.Font = baseFonts[root];
            DisposeScaledFonts(scaledFonts, null);
            scaledFonts.Clear();
        }

        private void ApplyFonts()
        {
            var startedFonts = scaledFonts;
            var currentFonts = new Dictionary<Font, Font>();
            foreach (var pair in baseFonts)
            {
                Font font;
                if (!currentFonts.TryGetValue(pair.Value, out font))
                {
                    font = ScaleFont(pair.Value, startedFonts);
                    currentFonts[pair.Value] = font;
                }
                pair.Key.Font = font;
            }
            scaledFonts = currentFonts;
            // Old fonts are disposed only after every control has its replacement; fonts reused in
            // this pass are kept.
            DisposeScaledFonts(startedFonts, currentFonts);
        }

        private Font ScaleFont(Font font, Dictionary<Font, Font> previous)
        {
            // Sizes snap to quarter points: 8.25 at 1.3 gives 10.725, which rounds to 10.75.
            float size = (float)(Math.Round(font.Size * FontScale / FontStep) * FontStep);
            // An unchanged or non-positive size keeps the base font itself, which this class never
            // disposes.
            if (size <= 0f || size == font.Size) return font;
            Font existing;
            // Reusing the font from the last pass avoids a new GDI font when the size has not
            // changed.
            if (previous.TryGetValue(font, out existing) && existing.Size == size) return existing;
            return new Font(font.FontFamily, size, font.Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
        }

        private void DisposeScaledFonts(Dictionary<Font, Font> fonts, Dictionary<Font, Font> keep)
        {
            var retained = keep == null ? new HashSet<Font>() : new HashSet<Font>(keep.Values);
            foreach (var pair in fonts)
                if (!object.ReferenceEquals(pair.Key, pair.Value) && !retained.Contains(pair.Value)) pair.Value.Dispose();
        }

        private void ApplyZoom(RichTextBox richTextBox)
        {
            // Clamped to just inside 1/64 and 64, since RichTextBox accepts only values strictly
            // between them.
            float zoom = Math.Max(0.016f, Math.Min(63.9f, FontScale));
            // Passing through 1 makes the next assignment take effect even when the zoom is
            // unchanged after the RTF reload.
            richTextBox.ZoomFactor = 1f;
            richTextBox.ZoomFactor = zoom;
        }

        // Track both designer controls and controls added later.
        private void Track(Control control)
        {
            if (!tracked.Add(control)) return;
            // Docked controls and tab pages get their bounds from their parent, so they are not
            // scaled directly.
            if (control.Dock == DockStyle.None && !(control is TabPage)) baseBounds[control] = control.Bounds;
            var scrollable = control as ScrollableControl;
            if (scrollable != null && scrollable.AutoScroll) scrollables.Add(scrollable);
            var richTextBox = control as RichTextBox;
            if (richTextBox != null) richTextBoxes.Add(richTextBox);
            else if (control.Parent != null && !control.Font.Equals(control.Parent.Font)) baseFonts[control] = control.Font;
            var list = control as ListView;
            if (list != null)
                foreach (ColumnHeader column in list.Columns) baseColumnWidths[column] = column.Width;
            control.ControlAdded += OnControlAdded;
            control.ControlRemoved += OnControlRemoved;
            foreach (Control child in control.Controls) Track(child);
        }

        private void Untrack(Control control)
        {
            control.ControlAdded -= OnControlAdded;
            control.ControlRemoved -= OnControlRemoved;
            foreach (Control child in control.Controls) Untrack(child);
            // The design bounds and font go back on the control, so a control that is added again
            // is tracked from them and not scaled a second time.
            Rectangle bounds;
            if (baseBounds.TryGetValue(control, out bounds)) control.Bounds = bounds;
            Font font;
            if (baseFonts.TryGetValue(control, out font)) control.Font = font;
            tracked.Remove(control);
            baseBounds.Remove(control);
            baseFonts.Remove(control);
            richTextBoxes.Remove(control as RichTextBox);
            scrollables.Remove(control as ScrollableControl);
            var list = control as ListView;
            if (list != null)
                foreach (ColumnHeader column in list.Columns)
                {
                    int width;
                    if (baseColumnWidths.TryGetValue(column, out width)) column.Width = width;
                    baseColumnWidths.Remove(column);
                }
        }

        private void OnControlAdded(object sender, ControlEventArgs e)
        {
            Track(e.Control);
            ApplyTo(e.Control);
        }

        private void OnControlRemoved(object sender, ControlEventArgs e) { Untrack(e.Control); }

        private void ApplyTo(Control control)
        {
            Font baseFont;
            if (baseFonts.TryGetValue(control, out baseFont))
            {
                Font scaled;
                if (!scaledFonts.TryGetValue(baseFont, out scaled))
                {
                    scaled = ScaleFont(baseFont, scaledFonts);
                    scaledFonts[baseFont] = scaled;
                }
                control.Font = scaled;
            }
            Rectangle bounds;
            if (baseBounds.TryGetValue(control, out bounds))
            {
                Rectangle scaled = ScaleRectangle(bounds);
                // A control added to a scrolled parent is shifted by the scroll offset, since its
                // base bounds are unscrolled.
                Point offset = ScrollOffset(control);
                scaled.Offset(offset.X, offset.Y);
                control.Bounds = scaled;
            }
            RichTextBox richTextBox = control as RichTextBox;
            if (richTextBox != null) ApplyZoom(richTextBox);
            foreach (Control child in control.Controls) ApplyTo(child);
        }

        private static Point ScrollOffset(Control control)
        {
            var parent = control.Parent as ScrollableControl;
            return parent != null && parent.AutoScroll ? parent.AutoScrollPosition : Point.Empty;
        }
    }
}
