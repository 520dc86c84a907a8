using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObmeLia.Controller;
using ObmeLia.Model;

namespace ObmeLia.View
{
    /// <summary>
    /// The clubs of the shown club's country as points at their map positions. The shown club,
    /// its arch rival and its fan friendship get the colours of the Karte tab's legend; a click
    /// raises PositionPicked with the map position under the mouse.
    /// </summary>
    public class ClubMap : Control
    {
        internal static readonly Color OwnColor = Color.FromArgb(200, 30, 30);
        internal static readonly Color RivalColor = Color.FromArgb(30, 30, 30);
        internal static readonly Color FriendColor = Color.FromArgb(30, 140, 40);
        private const int MapMargin = 12;
        private const int Dot = 7;

        private List<ClubRecords.Entry> clubs = new List<ClubRecords.Entry>();
        private Club club;

        public event EventHandler<MapPositionEventArgs> PositionPicked;

        public ClubMap()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        internal List<ClubRecords.Entry> Clubs
        {
            get { return clubs; }
            set
            {
                clubs = value ?? new List<ClubRecords.Entry>();
                Invalidate();
            }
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

        /// <summary>
        /// The map area the country's clubs span, at least one unit wide and high so that the
        /// scale stays finite. An edited position of the shown club does not move it.
        /// </summary>
        private RectangleF Area()
        {
            if (clubs.Count == 0)
                return new RectangleF(club == null ? 0 : club.MapX, club == null ? 0 : club.MapY, 1, 1);
            float left = clubs.Min(c => c.MapX), top = clubs.Min(c => c.MapY);
            return RectangleF.FromLTRB(left, top, Math.Max(clubs.Max(c => c.MapX), left + 1), Math.Max(clubs.Max(c => c.MapY), top + 1));
        }

        internal PointF ToScreen(RectangleF area, float x, float y)
        {
            return new PointF(MapMargin + (x - area.Left) * (Width - 2 * MapMargin) / area.Width,
                              MapMargin + (y - area.Top) * (Height - 2 * MapMargin) / area.Height);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            RectangleF area = Area();
            float x = area.Left + (e.X - MapMargin) * area.Width / Math.Max(1, Width - 2 * MapMargin);
            float y = area.Top + (e.Y - MapMargin) * area.Height / Math.Max(1, Height - 2 * MapMargin);
            PositionPicked?.Invoke(this, new MapPositionEventArgs((short)Math.Round(x), (short)Math.Round(y)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            RectangleF area = Area();
            foreach (ClubRecords.Entry entry in clubs)
            {
                // The shown club is drawn last at its own (possibly edited) position.
                if (club != null && entry.Id == club.Id) continue;
                Color color = club != null && entry.Id == club.ArchRivalId ? RivalColor
                    : club != null && entry.Id == club.FanFriendshipId ? FriendColor : Color.Gray;
                Draw(e.Graphics, ToScreen(area, entry.MapX, entry.MapY), color, color != Color.Gray ? entry.Name : null);
            }
            if (club != null)
                Draw(e.Graphics, ToScreen(area, club.MapX, club.MapY), OwnColor, club.ClubName);
        }

        private void Draw(Graphics graphics, PointF at, Color color, string name)
        {
            using (var brush = new SolidBrush(color))
            {
                graphics.FillEllipse(brush, at.X - Dot / 2f, at.Y - Dot / 2f, Dot, Dot);
                if (name != null)
                    graphics.DrawString(name, Font, brush, at.X + Dot, at.Y - Font.Height / 2f);
            }
        }
    }

    public class MapPositionEventArgs : EventArgs
    {
        public MapPositionEventArgs(short x, short y) { X = x; Y = y; }
        public short X { get; }
        public short Y { get; }
    }
}
