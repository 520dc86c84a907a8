using System;
using System.Drawing;
using System.Windows.Forms;
using ObmeLia.Model;

namespace ObmeLia.View
{
    /// <summary>
    /// Plan of the stadium: the twelve blocks A-L around the pitch, three to a side, clockwise
    /// from the top left. Each block is coloured by its kind (the legend of the Stadion tab) and
    /// a click selects it.
    /// </summary>
    public class StadiumPlan : Control
    {
        internal static readonly Color StandingOpenColor = Color.FromArgb(150, 200, 120);
        internal static readonly Color StandingRoofedColor = Color.FromArgb(60, 130, 50);
        internal static readonly Color SeatsOpenColor = Color.FromArgb(140, 170, 230);
        internal static readonly Color SeatsRoofedColor = Color.FromArgb(40, 80, 170);
        internal static readonly Color BoxesColor = Color.FromArgb(200, 160, 60);
        internal static readonly Color NegativeColor = Color.FromArgb(200, 70, 60);

        private Club club;
        private int selectedBlock;

        public event EventHandler BlockSelected;

        public StadiumPlan()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public Club Club
        {
            get { return club; }
            set
            {
                club = value;
                Invalidate();
            }
        }

        public int SelectedBlock
        {
            get { return selectedBlock; }
            set
            {
                selectedBlock = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Boxes for the box block, the negative colour while a block is being built (weeks left)
        /// or holds a negative count, otherwise the larger of standing places and seats, darker
        /// under a roof.
        /// </summary>
        internal static Color BlockColor(Club club, int block)
        {
            if (club.GetWeeks(block) > 0 || club.GetStandings(block) < 0 || club.GetSeats(block) < 0)
                return NegativeColor;
            if (block == Club.BoxBlock)
                return BoxesColor;
            bool roof = club.HasRoof(block);
            return club.GetSeats(block) > club.GetStandings(block)
                ? (roof ? SeatsRoofedColor : SeatsOpenColor)
                : (roof ? StandingRoofedColor : StandingOpenColor);
        }

        /// <summary>Block 0-2 along the top, 3-5 down the right, 6-8 along the bottom, 9-11 up the left.</summary>
        internal Rectangle BlockBounds(int block)
        {
            int depth = Math.Max(10, Math.Min(Width, Height) / 5);
            int side = block / 3, place = block % 3;
            int across = (Width - 2 * depth) / 3, down = (Height - 2 * depth) / 3;
            switch (side)
            {
                case 0: return new Rectangle(depth + place * across, 0, across - 2, depth - 2);
                case 1: return new Rectangle(Width - depth + 2, depth + place * down, depth - 2, down - 2);
                case 2: return new Rectangle(Width - depth - (place + 1) * across + 2, Height - depth + 2, across - 2, depth - 2);
                default: return new Rectangle(0, Height - depth - (place + 1) * down + 2, depth - 2, down - 2);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            for (int block = 0; block < Club.BlockCount; block++)
            {
                if (!BlockBounds(block).Contains(e.Location)) continue;
                SelectedBlock = block;
                BlockSelected?.Invoke(this, EventArgs.Empty);
                return;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int depth = Math.Max(10, Math.Min(Width, Height) / 5);
            using (var pitch = new SolidBrush(Color.FromArgb(70, 150, 70)))
                e.Graphics.FillRectangle(pitch, depth + 4, depth + 4, Width - 2 * depth - 8, Height - 2 * depth - 8);
            if (club == null) return;
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                for (int block = 0; block < Club.BlockCount; block++)
                {
                    Rectangle bounds = BlockBounds(block);
                    using (var fill = new SolidBrush(BlockColor(club, block)))
                        e.Graphics.FillRectangle(fill, bounds);
                    if (block == selectedBlock)
                        e.Graphics.DrawRectangle(new Pen(ForeColor, 2), bounds);
                    e.Graphics.DrawString(Club.BlockLetters[block].ToString(), Font, Brushes.White, bounds, format);
                }
            }
        }
    }
}
