/*
 * Scales a form and its child controls to any client size by keeping each control's design-time
 * bounds, font, list column widths and rich-text zoom, and recomputing them from those values on
 * every ScaleTo call, not from the current, already scaled state. Controls are tracked recursively
 * from the root, and ControlAdded and ControlRemoved handlers keep that record up to date as
 * children come and go. Scaled fonts are cached per base font and carried from one ScaleTo to the
 * next, and any font no longer used is disposed. Dispose puts design fonts, bounds and column
 * widths back before it releases the scaled fonts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace AnstossTrainer.Shared {
    /// <summary>
    /// Resizes a form and the fixed pixel geometry of its controls.
    /// </summary>
    sealed class ViewScaler : IDisposable {

        /// <summary>
        /// Win32 message that turns a window's repainting off (wParam 0) or back on (wParam 1).
        /// </summary>
        private const int WM_SETREDRAW = 0x000b;
        /// <summary>
        /// Scaled font sizes are rounded to multiples of this step.
        /// </summary>
        private const float FontStep = 0.25f;
        private readonly Control root;
        /// <summary>
        /// Root size at construction, which every ScaleTo measures against.
        /// </summary>
        private readonly Size baseSize;
        /// <summary>
        /// Scale that the design layout was made for; FontScale divides by it.
        /// </summary>
        private readonly SizeF designScale;
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg,
            IntPtr wParam, IntPtr lParam);
        internal float ScaleX { get; private set; } = 1;
        internal float ScaleY { get; private set; } = 1;
        /// <summary>
        /// Uses the smaller of the two axis ratios so text never grows more than the tighter axis
        /// allows. Example: with designScale 1x1, ScaleX 1.5 and ScaleY 1.2 give 1.2.
        /// </summary>
        internal float FontScale { get {
            return Math.Min(ScaleX / designScale.Width,
                ScaleY / designScale.Height);
        } }
        internal ViewScaler(Control root) : this(root, new SizeF(1, 1)) {}
        internal ViewScaler(Control root, SizeF designScale) {
            this.root = root;
            this.baseSize = root.Size;
            // A zero or negative design scale would make FontScale divide by zero or go negative,
            // so it falls back to 1x1.
            this.designScale = designScale.Width > 0 && designScale.Height > 0 ?
                designScale : new SizeF(1, 1);
            // Turning off the framework's own automatic scaling keeps it from resizing controls on
            // top of the scaling done here.
            if (root is ContainerControl container)
                container.AutoScaleMode = AutoScaleMode.None;
            // The root's font is always recorded, even though child fonts are only recorded when
            // they differ from their parent's.
            this.baseFonts[root] = root.Font;
            // A scrolled root is reset like any other scrollable, so its children are not placed
            // in unscrolled coordinates while it stays scrolled.
            if (root is ScrollableControl scrollable && scrollable.AutoScroll)
                this.scrollables.Add(scrollable);
            this.root.ControlAdded += this.OnControlAdded;
            this.root.ControlRemoved += this.OnControlRemoved;
            foreach (Control child in root.Controls)
                this.Track(child);
        }
        private readonly HashSet<Control> tracked = new HashSet<Control>();
        private readonly Dictionary<Control, Rectangle> baseBounds =
            new Dictionary<Control, Rectangle>();
        private readonly Dictionary<Control, Font> baseFonts = new Dictionary<Control, Font>();
        private readonly Dictionary<ColumnHeader, int> baseColumnWidths =
            new Dictionary<ColumnHeader, int>();
        private readonly List<RichTextBox> richTextBoxes = new List<RichTextBox>();
        private readonly List<ScrollableControl> scrollables = new List<ScrollableControl>();
        /// <summary>
        /// Base font to scaled font from the last pass; a value equal to its key means that font
        /// needed no change.
        /// </summary>
        private Dictionary<Font, Font> scaledFonts = new Dictionary<Font, Font>();
        internal void ScaleTo(Size size) {
            // Zero or negative sizes would give a zero scale or a division by zero, so they are
            // ignored and the previous scale stays in place.
            if (this.baseSize.Width <= 0 || this.baseSize.Height <= 0 ||
                size.Width <= 0 || size.Height <= 0) return;
            float previousScaleX = this.ScaleX;
            float previousScaleY = this.ScaleY;
            this.ScaleX = (float)size.Width / this.baseSize.Width;
            this.ScaleY = (float)size.Height / this.baseSize.Height;
            bool redraw = this.root.IsHandleCreated;
            // Repainting is paused while every bounds and font changes, and it is switched back on
            // in the finally block.
            if (redraw) SendMessage(root.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
            // Scroll positions are reset to the origin so the design bounds, which are unscrolled
            // coordinates, land in the right place. Offsets are kept in the same order as
            // scrollables so they can be restored by index.
            var scrollOffsets = new List<Point>();
            foreach (var scrollable in this.scrollables) {
                scrollOffsets.Add(scrollable.AutoScrollPosition);
                scrollable.AutoScrollPosition = Point.Empty;
            }
            this.root.SuspendLayout();
            try {
                // RTF is captured before fonts change because setting Font on a RichTextBox
                // applies one font to the whole text and drops per-run formatting.
                var richTextBoxState = new List<KeyValuePair<RichTextBox, string>>();
                var originalRichTextFonts = new List<Font>();
                foreach (var richTextBox in this.richTextBoxes) {
                    richTextBoxState.Add(new KeyValuePair<RichTextBox, string>(
                        richTextBox, richTextBox.Rtf));
                    originalRichTextFonts.Add(richTextBox.Font);
                }
                this.ApplyFonts();
                // Rich text boxes get no font of their own from Track, but they inherit their
                // parent's font, so ApplyFonts can still change it; only those boxes have their
                // saved RTF written back.
                for (int index = 0; index < richTextBoxState.Count; index++)
                    if (richTextBoxState[index].Key.Font !=
                        originalRichTextFonts[index])
                        richTextBoxState[index].Key.Rtf =
                            richTextBoxState[index].Value;
                // Each control is placed from its design bounds, so scaling up and then back down
                // does not pile up rounding errors.
                foreach (KeyValuePair<Control, Rectangle> entry in this.baseBounds)
                    entry.Key.Bounds = this.ScaleRectangle(entry.Value);
                // List column widths follow only the horizontal scale.
                foreach (var entry in this.baseColumnWidths)
                    entry.Key.Width =
                        (int)Math.Round(entry.Value * this.ScaleX);
                foreach (var richTextBox in this.richTextBoxes)     
                    this.ApplyZoom(richTextBox);
                // Resizing the root is the last step; its own bounds are not in baseBounds.
                this.root.Size = size;
            } finally {
                this.root.ResumeLayout();
                // AutoScrollPosition reads back as negative values but is set with positive ones,
                // hence the sign flip. The old offset is rescaled by new/old scale. Example:
                // offset (0, -100) with ScaleY going from 1 to 1.5 gives a position of (0, 150).
                for (int index = 0; index < scrollOffsets.Count; index++)
                    this.scrollables[index].AutoScrollPosition =
                        new Point(
                            (int)Math.Round(-scrollOffsets[index].X *
                                this.ScaleX / previousScaleX),
                            (int)Math.Round(-scrollOffsets[index].Y *
                                this.ScaleY / previousScaleY));
                if (redraw) {
                    SendMessage(this.root.Handle, WM_SETREDRAW, new IntPtr(1),
                        IntPtr.Zero);
                    // Invalidate(true) repaints the children as well, since nothing was drawn
                    // while redraw was off.
                    this.root.Invalidate(true);
                }
            }
        }
        /// <summary>
        /// Scales the edges rather than the size, so two controls sharing an edge stay flush.
        /// Example at 1.2: a right edge of 25 and a neighbour's left edge of 25 both become 30, and
        /// a 10..25 control ends up 12..30, 18 wide.
        /// </summary>
        private Rectangle ScaleRectangle(Rectangle bounds) {
            int left = (int)Math.Round(bounds.Left * this.ScaleX);
            int top = (int)Math.Round(bounds.Top * this.ScaleY);
            int right = (int)Math.Round(bounds.Right * this.ScaleX);
            int bottom = (int)Math.Round(bounds.Bottom * this.ScaleY);
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Each distinct base font is scaled once per pass, and all controls that use an equal font
        /// share the result. Fonts still in use from the last pass are reused, and the rest are
        /// disposed after every control has been given its new font.
        /// </summary>
        private void ApplyFonts() {
            var previousFonts = this.scaledFonts;
            var currentFonts = new Dictionary<Font, Font>();
            foreach (KeyValuePair<Control, Font> entry in this.baseFonts) {
                if (!currentFonts.TryGetValue(entry.Value, out Font scaled)) {
                    scaled = this.ScaleFont(entry.Value, previousFonts);
                    currentFonts[entry.Value] = scaled;
                }
                entry.Key.Font = scaled;
            }
            this.scaledFonts = currentFonts;
            this.DisposeScaledFonts(previousFonts, currentFonts);
        }

        /// <summary>
        /// Example: size 8.25 at FontScale 1.2 gives 9.9, which is 39.6 steps; that rounds to 40,
        /// so the size is 10. The original font is returned when the size is unchanged or would be
        /// zero or less, and a font cached from the last pass is reused if its size matches.
        /// </summary>
        private Font ScaleFont(Font font, Dictionary<Font, Font> previous) {
            float scaledSize = (float)(Math.Round(
                font.Size * this.FontScale / FontStep) * FontStep);
            if (scaledSize <= 0 || scaledSize == font.Size)
                return font;
            if (previous.TryGetValue(font, out Font cached) &&
                cached.Size == scaledSize)
                return cached;
            return new Font(font.FontFamily, scaledSize, font.Style,
                font.Unit, font.GdiCharSet, font.GdiVerticalFont);
        }

        /// <summary>
        /// Disposes the scaled fonts in fonts unless keep also uses them; a null keep disposes all
        /// of them. Entries whose value is the base font itself are skipped, because those fonts
        /// are not owned here.
        /// </summary>
        private void DisposeScaledFonts(Dictionary<Font, Font> fonts,
            Dictionary<Font, Font> keep) {
            HashSet<Font> kept = keep == null ? new HashSet<Font>() :
                new HashSet<Font>(keep.Values);
            foreach (var entry in fonts) {
                if (entry.Key == entry.Value) continue;
                if (!kept.Contains(entry.Value)) entry.Value.Dispose();
            }
        }

        private void ApplyZoom(RichTextBox richTextBox) {
            // RichTextBox accepts only values strictly between 1/64 and 64, so the clamp stays
            // just inside them.
            float zoom = Math.Max(0.016f,
                Math.Min(63.9f, this.FontScale));
            richTextBox.ZoomFactor = 1;
            richTextBox.ZoomFactor = zoom;
        }
        public void Dispose() {
            this.root.ControlAdded -= this.OnControlAdded;
            this.root.ControlRemoved -= this.OnControlRemoved;
            // Iterates over a copy because Untrack removes entries from tracked. Untrack gives each
            // control its design font back, and the root gets its own here, so no control keeps a
            // scaled font that is disposed below.
            foreach (Control control in new List<Control>(this.tracked))
                this.Untrack(control);
            this.root.Font = this.baseFonts[this.root];
            // Each scaled font is disposed here only after every control has been given its design
            // font back.
            this.DisposeScaledFonts(this.scaledFonts, null);
            this.scaledFonts.Clear();
        }

        /// <summary>
        /// The HashSet check stops a control from being registered twice. Docked controls and tab
        /// pages are left to their parent's layout, so no bounds are kept for them. A font is only
        /// recorded when it differs from the parent's; otherwise the control inherits its parent's
        /// scaled font.
        /// </summary>
        private void Track(Control control) {
            if (!this.tracked.Add(control)) return;
            if (control.Dock == DockStyle.None && !(control is TabPage))
                this.baseBounds[control] = control.Bounds;
            if (control is ScrollableControl scrollable &&
                scrollable.AutoScroll)
                this.scrollables.Add(scrollable);
            if (control is RichTextBox richTextBox)
                this.richTextBoxes.Add(richTextBox);
            else if (control.Parent != null &&
                !control.Font.Equals(control.Parent.Font))
                this.baseFonts[control] = control.Font;
            if (control is ListView listView)
                foreach (ColumnHeader column in listView.Columns)
                    this.baseColumnWidths[column] = column.Width;
            // Handlers go on every tracked container, so controls added at any depth are picked
            // up.
            control.ControlAdded += this.OnControlAdded;
            control.ControlRemoved += this.OnControlRemoved;
            foreach (Control child in control.Controls) this.Track(child);
        }

        private void Untrack(Control control) {
            control.ControlAdded -= this.OnControlAdded;
            control.ControlRemoved -= this.OnControlRemoved;
            // Children are restored before their own entries are removed, working depth-first.
            foreach (Control child in control.Controls) this.Untrack(child);
            // The design bounds and font go back on the control, so a control that is added again
            // is tracked from them and not scaled a second time.
            if (this.baseBounds.TryGetValue(control, out Rectangle bounds)) control.Bounds = bounds;
            if (this.baseFonts.TryGetValue(control, out Font font)) control.Font = font;
            this.tracked.Remove(control);
            this.baseBounds.Remove(control);
            this.baseFonts.Remove(control);
            // A control that is not a RichTextBox or ScrollableControl passes null here, which
            // matches nothing.
            this.richTextBoxes.Remove(control as RichTextBox);
            this.scrollables.Remove(control as ScrollableControl);
            if (control is ListView listView)
                foreach (ColumnHeader column in listView.Columns) {
                    if (this.baseColumnWidths.TryGetValue(column, out int width)) column.Width = width;
                    this.baseColumnWidths.Remove(column);
                }
        }
        /// <summary>
        /// A control added after ScaleTo is brought to the current scale right away instead of
        /// waiting for the next resize.
        /// </summary>
        private void OnControlAdded(object sender, ControlEventArgs e) {
            this.Track(e.Control);
            this.ApplyTo(e.Control);
        }

        private void OnControlRemoved(object sender, ControlEventArgs e) {
            this.Untrack(e.Control);
        }

        /// <summary>
        /// Unlike ScaleTo, this leaves the parent's scroll position as it is, so the scaled bounds
        /// are shifted by it. Example: if the parent is scrolled 40 down, AutoScrollPosition is (0,
        /// -40) and a scaled top of 120 becomes 80. New scaled fonts are added to scaledFonts, so
        /// the next ApplyFonts can reuse or dispose them.
        /// </summary>
        private void ApplyTo(Control control) {
            if (this.baseFonts.TryGetValue(control, out Font font)) {
                if (!this.scaledFonts.TryGetValue(font, out Font scaled)) {
                    scaled = this.ScaleFont(font, this.scaledFonts);
                    this.scaledFonts[font] = scaled;
                }
                control.Font = scaled;
            }
            if (this.baseBounds.TryGetValue(control, out Rectangle bounds)) {
                Rectangle scaled = this.ScaleRectangle(bounds);
                Point scroll = ScrollOffset(control);
                scaled.Offset(scroll.X, scroll.Y);
                control.Bounds = scaled;
            }
            if (control is RichTextBox richTextBox)
                this.ApplyZoom(richTextBox);
            foreach (Control child in control.Controls) this.ApplyTo(child);
        }

        /// <summary>
        /// Point.Empty when the parent does not auto-scroll.
        /// </summary>
        private static Point ScrollOffset(Control control) {
            return control.Parent is ScrollableControl scrollable &&
                scrollable.AutoScroll ? scrollable.AutoScrollPosition :
                Point.Empty;
        }
    }
}
