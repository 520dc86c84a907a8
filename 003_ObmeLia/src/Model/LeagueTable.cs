using System.Collections.Generic;
using System.Linq;

namespace ObmeLia.Model
{
    /// <summary>How a league's table comes about.</summary>
    public enum LeagueMode
    {
        Played,
        Simulated,
        SimulatedInactive,
        NoResults
    }

    /// <summary>
    /// One league as read from the game: header, club ids and the result grid.
    /// </summary>
    public class LeagueTable
    {
        /// <summary>
        /// The grid layout is not known from the code, only its 1152 bytes: it is taken as 24 × 24
        /// cells (home club's list position × away club's), each two bytes, home goals then away
        /// goals, and NoResult in both bytes for a match not played. It must match the game's
        /// result grid at league +1162.
        /// </summary>
        internal const int GridClubs = 24;
        internal const int CellSize = 2;
        internal const byte NoResult = 0xFF;

        /// <summary>Not known from the code: three points a win, one a draw.</summary>
        internal const int PointsForWin = 3;

        public int Index { get; set; }
        public PlayerEnums.Country Country { get; set; }
        public short Matchdays { get; set; }
        public short Played { get; set; }
        public short[] ClubIds { get; set; }
        public byte[] Grid { get; set; }
        /// <summary>0 for the top league of the country.</summary>
        public int Level { get; set; }
        public string Name { get; set; }
        public LeagueMode Mode { get; set; }
        /// <summary>One per entry of ClubIds.</summary>
        public string[] ClubNames { get; set; }
        /// <summary>One licence byte per entry of ClubIds.</summary>
        public byte[] Licences { get; set; }

        /// <summary>
        /// The table from the grid, best first: points, goal difference, goals; a tie keeps the
        /// list order. Without results (NoResults) it is the order of the club list.
        /// </summary>
        public IEnumerable<LeagueTableRow> Standings()
        {
            var rows = Enumerable.Range(0, ClubIds.Length).Select(position => new LeagueTableRow
            {
                ListPosition = position,
                ClubId = ClubIds[position],
                Name = ClubNames != null && position < ClubNames.Length ? ClubNames[position] : null,
                Licence = Licences != null && position < Licences.Length ? Licences[position] : (byte)0
            }).ToList();
            if (Mode != LeagueMode.NoResults)
            {
                for (int home = 0; home < rows.Count; home++)
                {
                    for (int away = 0; away < rows.Count; away++)
                    {
                        int cell = Cell(home, away);
                        if (home == away || Grid[cell] == NoResult)
                            continue;
                        rows[home].Add(Grid[cell], Grid[cell + 1]);
                        rows[away].Add(Grid[cell + 1], Grid[cell]);
                    }
                }
            }
            return rows.OrderByDescending(r => r.Points).ThenByDescending(r => r.GoalsFor - r.GoalsAgainst)
                .ThenByDescending(r => r.GoalsFor).ThenBy(r => r.ListPosition).ToList();
        }

        /// <summary>
        /// Rebuilds the grid so that the standings follow order (list positions, first place
        /// first): of any two clubs the better placed wins both matches 1:0.
        /// </summary>
        public void SetResults(IList<int> order)
        {
            for (int upper = 0; upper < order.Count; upper++)
            {
                for (int lower = upper + 1; lower < order.Count; lower++)
                {
                    SetCell(order[upper], order[lower], 1, 0);
                    SetCell(order[lower], order[upper], 0, 1);
                }
            }
        }

        private void SetCell(int home, int away, byte homeGoals, byte awayGoals)
        {
            Grid[Cell(home, away)] = homeGoals;
            Grid[Cell(home, away) + 1] = awayGoals;
        }

        private static int Cell(int home, int away)
        {
            return (home * GridClubs + away) * CellSize;
        }
    }

    /// <summary>One club's line in a league table.</summary>
    public class LeagueTableRow
    {
        /// <summary>The club's position in the league's club list (not its place).</summary>
        public int ListPosition { get; set; }
        public short ClubId { get; set; }
        public string Name { get; set; }
        public int Games { get; set; }
        public int Wins { get; set; }
        public int Draws { get; set; }
        public int Losses { get; set; }
        public int GoalsFor { get; set; }
        public int GoalsAgainst { get; set; }
        public int Points
        {
            get { return Wins * LeagueTable.PointsForWin + Draws; }
        }
        /// <summary>Bits 0-1 deduction this season, 2-3 next season, bit 7 refused.</summary>
        public byte Licence { get; set; }
        public bool LicenceRefused
        {
            get { return (Licence & 0x80) != 0; }
        }

        internal void Add(int goalsFor, int goalsAgainst)
        {
            Games++;
            GoalsFor += goalsFor;
            GoalsAgainst += goalsAgainst;
            if (goalsFor > goalsAgainst)
                Wins++;
            else if (goalsFor == goalsAgainst)
                Draws++;
            else
                Losses++;
        }
    }
}
