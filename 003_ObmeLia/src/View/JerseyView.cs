/*
 * Draws two player figures side by side, one for each kit set (0 and 1), and lets the user edit
 * the assigned Club's kit colours and shirt patterns. All garment shapes are built in a 140×300
 * figure space. FigureTransform maps that space onto the control for painting, for mouse hit
 * testing and for GarmentCentre, so each shape is defined only once. Left and right clicks step a
 * garment's colour through Colors, and the radio buttons set the shirt pattern. Both edits write
 * into the Club, repaint and raise JerseyChanged. Assigning Club re-syncs the radio buttons under
 * the showing flag so that the sync does not write back into the club.
 */
using ObmeLia.Model;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace ObmeLia.View
{
    /// <summary>
    /// Malbrett für die beiden Trikotsätze des Vereins, mit GDI+ gezeichnet. Ein Klick
    /// auf Hemd, Hose oder Strümpfe wählt deren Farbe weiter, über die Radioknöpfe stellt man das
    /// Streifenmuster ein.
    /// </summary>
    public class JerseyView : Control
    {
        /// <summary>
        /// Raised after a user edit has been written into the club, either by a colour step in
        /// Cycle or a pattern change in SetPattern, but not when the Club property is assigned.
        /// </summary>
        public event EventHandler JerseyChanged;

        /// <summary>
        /// Palette indexed by the byte value of ClubEnums.JerseyColor; Cycle wraps modulo its
        /// length (13 entries), and ToColor paints values past the end in gray.
        /// </summary>
        internal static readonly Color[] Colors =
        {
            Color.FromArgb(240, 242, 244),
            Color.FromArgb(185, 12, 24),
            Color.FromArgb(244, 230, 20),
            Color.FromArgb(10, 20, 160),
            Color.FromArgb(90, 206, 30),
            Color.FromArgb(0, 120, 20),
            Color.FromArgb(0, 158, 142),
            Color.FromArgb(150, 220, 240),
            Color.FromArgb(140, 66, 24),
            Color.FromArgb(160, 30, 170),
            Color.FromArgb(255, 133, 16),
            Color.FromArgb(40, 40, 40),
            Color.FromArgb(140, 25, 75),
        };

        /// <summary>
        /// Size of the figure coordinate space in which every polygon, band and centre point below
        /// is given; FigureScale fits this box into the control.
        /// </summary>
        private const float FigureWidth = 140f;
        private const float FigureHeight = 300f;

        /// <summary>
        /// The label at index i sits beside the i-th value returned by Enum.GetValues for
        /// ShirtPattern, so the order and count must match that enum.
        /// </summary>
        private static readonly string[] PatternLabels =
        {
            "neutral", "längs", "quer", "Halb/Halb",
            "Schulter", "Brustring", "Ärmel w. H.",
        };

        private readonly GroupBox patternBox;
        /// <summary>
        /// One array of radio buttons per kit set, in enum order; each button's Tag holds its
        /// ShirtPattern, and the Club setter and PatternButton both rely on that.
        /// </summary>
        private readonly RadioButton[][] patternButtons = new RadioButton[2][];
        private Club club;
        /// <summary>
        /// True while the Club setter checks buttons, so SetPattern ignores the CheckedChanged
        /// events this causes.
        /// </summary>
        private bool showing;

        public JerseyView()
        {
            // UserPaint with double buffering lets OnPaint draw the figures without flicker, and
            // ResizeRedraw repaints on every resize because the scale depends on the size.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            patternBox = new GroupBox
            {
                Text = "Streifenmuster",
                BackColor = Color.Transparent,
                Size = new Size(110, 150),
                Name = "PatternBox",
            };
            // Each set gets its own Panel, so WinForms treats the two columns as separate radio
            // groups: checking a pattern in set 0 does not uncheck set 1.
            var patterns = ((ClubEnums.ShirtPattern[])Enum.GetValues(typeof(ClubEnums.ShirtPattern))).ToArray();
            for (int set = 0; set < 2; set++)
            {
                var column = new Panel
                {
                    BackColor = Color.Transparent,
                    Location = new Point(set == 0 ? 6 : 88, 16),
                    Size = new Size(16, patterns.Length * 18),
                    Name = "PatternColumn" + (set + 1),
                };
                patternButtons[set] = new RadioButton[patterns.Length];
                for (int index = 0; index < patterns.Length; index++)
                {
                    // Copy of the loop counter for the lambda; a captured for-variable would be 2
                    // by the time any handler runs.
                    int chosenSet = set;
                    var pattern = patterns[index];
                    var button = new RadioButton
                    {
                        Location = new Point(0, index * 18),
                        Size = new Size(16, 16),
                        BackColor = Color.Transparent,
                        Tag = pattern,
                        Name = "Pattern" + (set + 1) + pattern,
                    };
                    // CheckedChanged fires for the button losing its check as well, so only the
                    // newly checked button reports its pattern.
                    button.CheckedChanged += (o, e) => { if (button.Checked) SetPattern(chosenSet, pattern); };
                    patternButtons[set][index] = button;
                    column.Controls.Add(button);
                }
                patternBox.Controls.Add(column);
            }
            // Muster-Namen in die Mitte.
            for (int index = 0; index < patterns.Length; index++)
            {
                // Labels span x 22 to 88, the gap between the left column at x 6 and the right
                // column at x 88, so one label serves both rows.
                patternBox.Controls.Add(new Label
                {
                    Text = PatternLabels[index],
                    Location = new Point(22, 17 + index * 18),
                    Size = new Size(66, 16),
                    TextAlign = ContentAlignment.MiddleCenter,
                    BackColor = Color.Transparent,
                });
            }
            Controls.Add(patternBox);
            BackColor = Color.FromArgb(222, 178, 70);
        }

        /// <summary>
        /// Returns the rectangles, in figure space, that PaintFigure fills in the shorts colour
        /// after clipping to the shirt outline, so they may overhang it. Neutral yields nothing,
        /// and so does AermelWieHose, which PaintFigure handles by filling the sleeves.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<RectangleF> PatternBands(ClubEnums.ShirtPattern pattern)
        {
            switch (pattern)
            {
                case ClubEnums.ShirtPattern.Laengs:
                    // x = 42, 58, 74, 90, giving four 8-wide vertical stripes across the torso.
                    for (float x = 42f; x < 106; x += 16) yield return new RectangleF(x, 40, 8, 110);
                    break;
                case ClubEnums.ShirtPattern.Quer:
                    // y = 60, 78, 96, 114, 132, giving five 9-high horizontal bands.
                    for (float y = 60; y < 140; y += 18) yield return new RectangleF(0, y, FigureWidth, 9);
                    break;
                case ClubEnums.ShirtPattern.HalbHalb:
                    // Covers the left half up to x 70, the figure's vertical centre line.
                    yield return new RectangleF(0, 40, 70, 110);
                    break;
                case ClubEnums.ShirtPattern.Schulter:
                    yield return new RectangleF(0, 40, FigureWidth, 30);
                    break;
                case ClubEnums.ShirtPattern.Brustring:
                    yield return new RectangleF(0, 84, FigureWidth, 16);
                    break;
            }
        }

        public Club Club
        {
            get { return club; }
            set
            {
                club = value;
                // Setting Checked on one button auto-unchecks its siblings and fires
                // CheckedChanged; showing keeps those events from calling SetPattern. A null club
                // leaves every button unchecked.
                showing = true;
                try
                {
                    // Array.IndexOf recovers the set number (0 or 1) from the inner array being
                    // visited.
                    foreach (var set in patternButtons)
                        foreach (var button in set)
                            button.Checked = value != null && (ClubEnums.ShirtPattern)button.Tag == value.GetShirtPattern(Array.IndexOf(patternButtons, set));
                }
                finally
                {
                    // Reset in finally so a throwing club getter cannot leave the control deaf to
                    // later clicks.
                    showing = false;
                }
                Invalidate();
            }
        }

        internal RadioButton PatternButton(int set, ClubEnums.ShirtPattern pattern)
        {
            // First throws InvalidOperationException if no button of that set carries the pattern.
            return patternButtons[set].First(b => (ClubEnums.ShirtPattern)b.Tag == pattern);
        }

        private void SetPattern(int set, ClubEnums.ShirtPattern pattern)
        {
            // Skips the write during a Club sync, without a club, or when the pattern is
            // unchanged, so JerseyChanged only signals real edits.
            if (showing || club == null || club.GetShirtPattern(set) == pattern) return;
            club.SetShirtPattern(set, pattern);
            Invalidate();
            // The handler is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            var changed = JerseyChanged;
            if (changed != null) changed(this, EventArgs.Empty);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // Centres the pattern box horizontally and keeps it 8 px above the bottom edge.
            patternBox.Location = new Point((Width - patternBox.Width) / 2, Height - patternBox.Height - 8);
        }

        // --- Zeichnung & Hit-Test -----------------------------------------------------------

        private float FigureScale
        {
            // Smaller of a height fit (16 px margin) and a width fit where each figure gets a
            // third of the width, never below 0.1. Example 600×400: min(384/300, 200/140) = 1.28.
            get { return Math.Max(0.1f, Math.Min((Height - 16) / FigureHeight, Width / 3.0f / FigureWidth)); }
        }

        private PointF FigureOrigin(int set)
        {
            float scale = FigureScale;
            // Figure centres sit at 22% and 78% of the width and the figure is centred vertically;
            // with the example above set 0 starts at (132 − 89.6, 8) = (42.4, 8).
            return new PointF(Width * (set == 0 ? 0.22f : 0.78f) - FigureWidth * scale / 2, (Height - FigureHeight * scale) / 2);
        }

        private static GraphicsPath Torso()
        {
            return Polygon(38, 52, 102, 52, 106, 138, 34, 138);
        }

        private static GraphicsPath LeftSleeve()
        {
            return Polygon(38, 52, 22, 62, 10, 100, 28, 106, 36, 80);
        }

        private static GraphicsPath RightSleeve()
        {
            return Polygon(102, 52, 118, 62, 130, 100, 112, 106, 104, 80);
        }

        private static GraphicsPath Shirt()
        {
            // Winding fill mode makes the overlapping torso and sleeves fill and hit-test as one
            // union, with no unfilled overlap as Alternate mode would give. The caller owns and
            // must dispose the returned path.
            var path = new GraphicsPath(FillMode.Winding);
            using (var torso = Torso())
            using (var left = LeftSleeve())
            using (var right = RightSleeve())
            {
                path.AddPath(torso, false);
                path.AddPath(left, false);
                path.AddPath(right, false);
            }
            return path;
        }

        private static GraphicsPath Shorts()
        {
            // The inner points (74,194), (70,168) and (66,194) cut the gap between the legs. The
            // top edge at y 136 overlaps the torso hem at 138.
            return Polygon(34, 136, 106, 136, 112, 190, 74, 194, 70, 168, 66, 194, 28, 190);
        }

        private static GraphicsPath Socks()
        {
            var path = new GraphicsPath(FillMode.Winding);
            using (var left = Polygon(38, 238, 60, 238, 59, 280, 39, 280))
            using (var right = Polygon(80, 238, 102, 238, 101, 280, 81, 280))
            {
                path.AddPath(left, false);
                path.AddPath(right, false);
            }
            return path;
        }

        private static GraphicsPath Polygon(params float[] xy)
        {
            var path = new GraphicsPath();
            // Reads the arguments as x,y pairs; integer division drops an odd trailing value.
            path.AddPolygon(Enumerable.Range(0, xy.Length / 2).Select(i => new PointF(xy[2 * i], xy[2 * i + 1])).ToArray());
            return path;
        }

        private Matrix FigureTransform(int set)
        {
            var origin = FigureOrigin(set);
            float scale = FigureScale;
            var matrix = new Matrix();
            // With the default prepend order a figure point p becomes origin + scale·p.
            matrix.Translate(origin.X, origin.Y);
            matrix.Scale(scale, scale);
            return matrix;
        }

        internal enum Garment { Shirt, Shorts, Socks }

        internal Tuple<int, Garment> GarmentAt(Point point)
        {
            for (int set = 0; set < 2; set++)
            {
                using (var matrix = FigureTransform(set))
                {
                    // Inverting maps the mouse point back into figure space, where the paths are
                    // defined. Example: screen (132, 129.6) at scale 1.28 becomes (70, 95), inside
                    // the torso.
                    matrix.Invert();
                    var inv = new[] { (PointF)point };
                    matrix.TransformPoints(inv);
                    // Garments are tested in this order, and set 0 before set 1. The first hit
                    // wins, so in the 2-unit strip where shirt and shorts overlap a click counts
                    // as shirt. Skin, head and shoes are never hit.
                    foreach (var garment in new[] { Garment.Shirt, Garment.Shorts, Garment.Socks })
                    {
                        using (var path = garment == Garment.Shorts ? Shorts() : garment == Garment.Shirt ? Shirt() : Socks())
                            if (path.IsVisible(inv[0]))
                                return Tuple.Create(set, garment);
                    }
                }
            }
            // Null means the point missed every garment of both figures.
            return null;
        }

        internal Point GarmentCentre(int set, Garment garment)
        {
            // Fixed figure-space points inside each garment: the torso centre, the left leg of the
            // shorts, and the left sock, which spans x 38 to 60.
            var point = new[] { garment == Garment.Shorts ? new PointF(50, 160) : garment == Garment.Shirt ? new PointF(70, 95) : new PointF(49, 258) };
            using (var matrix = FigureTransform(set))
                matrix.TransformPoints(point);
            return Point.Round(point[0]);
        }

        /// <summary>
        /// step is +1 or −1 from OnMouseDown. The stored byte value moves by step and wraps through
        /// the palette, and the event is raised after every call with a club.
        /// </summary>
        internal void Cycle(int set, Garment garment, int step)
        {
            if (club == null) return;
            int count = Colors.Length;
            switch (garment)
            {
                case Garment.Shirt:
                    // C# % keeps the sign of the left operand, so the second "+ count) % count"
                    // lifts negatives: 0 − 1 gives −1, then 12; 12 + 1 gives 13, then 0.
                    club.SetShirtColor(set, (ClubEnums.JerseyColor)(byte)((((byte)club.GetShirtColor(set) + step) % count + count) % count));
                    break;
                case Garment.Shorts:
                    club.SetShortsColor(set, (ClubEnums.JerseyColor)(byte)((((byte)club.GetShortsColor(set) + step) % count + count) % count));
                    break;
                default:
                    club.SetSocksColor(set, (ClubEnums.JerseyColor)(byte)((((byte)club.GetSocksColor(set) + step) % count + count) % count));
                    break;
            }
            Invalidate();
            var changed = JerseyChanged;
            if (changed != null) changed(this, EventArgs.Empty);
        }

        internal static Color ToColor(ClubEnums.JerseyColor color)
        {
            // Values outside the palette paint gray instead of throwing.
            return (byte)color < Colors.Length ? Colors[(byte)color] : Color.Gray;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var hit = GarmentAt(e.Location);
            // Left click steps forward, right click back; other buttons and misses do nothing.
            if (hit != null && (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right))
                Cycle(hit.Item1, hit.Item2, e.Button == MouseButtons.Left ? 1 : -1);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Runs a full hit test on every move, rebuilding the garment paths each time.
            Cursor = GarmentAt(e.Location) != null ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Paints a diagonal gradient over the whole client area instead of a fill with
            // BackColor.
            using (var brush = new LinearGradientBrush(ClientRectangle, Color.FromArgb(246, 214, 110), Color.FromArgb(196, 140, 40), LinearGradientMode.ForwardDiagonal))
                e.Graphics.FillRectangle(brush, ClientRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            for (int set = 0; set < 2; set++)
            {
                // Saving and restoring the state keeps the first figure's transform from
                // compounding into the second's.
                var state = e.Graphics.Save();
                using (var matrix = FigureTransform(set))
                    e.Graphics.MultiplyTransform(matrix);
                PaintFigure(e.Graphics, set);
                e.Graphics.Restore(state);
            }
        }

        private static readonly Color Skin = Color.FromArgb(232, 184, 150);
        private static readonly Color Hair = Color.FromArgb(70, 45, 25);
        private static readonly Color Shoe = Color.FromArgb(25, 25, 25);

        private void PaintFigure(Graphics g, int set)
        {
            // Without a club both figures show JerseyColor.Weiss for every garment and the Neutral
            // pattern.
            var shirt = ToColor(club == null ? ClubEnums.JerseyColor.Weiss : club.GetShirtColor(set));
            var shorts = ToColor(club == null ? ClubEnums.JerseyColor.Weiss : club.GetShortsColor(set));
            var socks = ToColor(club == null ? ClubEnums.JerseyColor.Weiss : club.GetSocksColor(set));
            var pattern = club == null ? ClubEnums.ShirtPattern.Neutral : club.GetShirtPattern(set);
            using (var outline = new Pen(Color.FromArgb(120, 0, 0, 0), 1.2f))
            {
                outline.LineJoin = LineJoin.Round;
                using (var skin = new SolidBrush(Skin))
                {
                    // Skin is painted first so that sleeves, shorts, socks and shoes cover the
                    // ends of the arms, legs and neck. The arm polygons start at the sleeve's
                    // lower corners (10,100) and (28,106).
                    g.FillPolygon(skin, new[] { new PointF(10, 100), new PointF(28, 106), new PointF(24, 150), new PointF(14, 150) });
                    g.FillPolygon(skin, new[] { new PointF(130, 100), new PointF(112, 106), new PointF(116, 150), new PointF(126, 150) });
                    g.FillEllipse(skin, 11, 146, 16, 16);
                    g.FillEllipse(skin, 113, 146, 16, 16);
                    g.FillPolygon(skin, new[] { new PointF(36, 188), new PointF(64, 190), new PointF(60, 240), new PointF(38, 240) });
                    g.FillPolygon(skin, new[] { new PointF(76, 190), new PointF(104, 188), new PointF(102, 240), new PointF(80, 240) });
                    g.FillRectangle(skin, 62, 40, 16, 16);
                    g.FillEllipse(skin, 52, 6, 36, 42);
                    // Start 180 with a sweep of 180 fills the upper half of the ellipse as hair
                    // over the head.
                    using (var hair = new SolidBrush(Hair))
                        g.FillPie(hair, 50, 3, 40, 30, 180, 180);

                    using (var path = Shirt())
                    {
                        using (var brush = new SolidBrush(shirt))
                            g.FillPath(brush, path);
                        // Patterns use the shorts colour as the second colour.
                        if (pattern != ClubEnums.ShirtPattern.Neutral)
                        {
                            // The existing clip is kept so the shirt clip can be undone after the
                            // bands. Bands reaching past the shirt, such as full-width Quer
                            // stripes, are cut at its edge.
                            var previous = g.Clip;
                            g.SetClip(path, CombineMode.Intersect);
                            using (var brush = new SolidBrush(shorts))
                            {
                                foreach (var band in PatternBands(pattern))
                                    g.FillRectangle(brush, band);
                                // This pattern has no bands; it recolours both sleeves in the
                                // shorts colour instead.
                                if (pattern == ClubEnums.ShirtPattern.AermelWieHose)
                                {
                                    using (var left = LeftSleeve())
                                    using (var right = RightSleeve())
                                    {
                                        g.FillPath(brush, left);
                                        g.FillPath(brush, right);
                                    }
                                }
                            }
                            // Restores the earlier clip and then disposes the kept Region.
                            g.Clip = previous;
                            previous.Dispose();
                        }
                        g.DrawPath(outline, path);
                    }
                    // Shorts are drawn after the shirt outline, so they cover the shirt hem where
                    // the two overlap.
                    using (var path = Shorts())
                    using (var brush = new SolidBrush(shorts))
                    {
                        g.FillPath(brush, path);
                        g.DrawPath(outline, path);
                    }
                    using (var path = Socks())
                    using (var brush = new SolidBrush(socks))
                    {
                        g.FillPath(brush, path);
                        g.DrawPath(outline, path);
                    }
                    // Shoes at y 276 to 290 cover the sock bottoms at y 280.
                    using (var shoe = new SolidBrush(Shoe))
                    {
                        g.FillEllipse(shoe, 30, 276, 32, 14);
                        g.FillEllipse(shoe, 78, 276, 32, 14);
                    }
                }
            }
        }
    }
}
