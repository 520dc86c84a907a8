/*
 * Holds a coach's running progress counters, such as streaks, weeks in office, last position and
 * dismissal and resignation tallies, plus two bit fields, Marks and Flags. Each notifying property
 * raises PropertyChanged through Changed with its own name. HasSabotage, NaturalisationTalks and
 * NaturalisationRefusals are plain auto-properties and raise nothing. The bit helpers write
 * through Marks and Flags so bound views see each change, and PrepareLevelUp resets and sets a
 * group of these fields in one call.
 */
using System.ComponentModel;

namespace ObmeLia.Model
{
    public class CoachLevelState : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void Changed(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private short winStreak;

        public short WinStreak
        {
            get { return winStreak; }
            set { winStreak = value; Changed("WinStreak"); }
        }

        private short weeksInOffice;

        public short WeeksInOffice
        {
            get { return weeksInOffice; }
            set { weeksInOffice = value; Changed("WeeksInOffice"); }
        }

        private short unbeaten;

        public short Unbeaten
        {
            get { return unbeaten; }
            set { unbeaten = value; Changed("Unbeaten"); }
        }

        private byte lastPosition;

        public byte LastPosition
        {
            get { return lastPosition; }
            set { lastPosition = value; Changed("LastPosition"); }
        }

        private byte promotionsInARow;

        public byte PromotionsInARow
        {
            get { return promotionsInARow; }
            set { promotionsInARow = value; Changed("PromotionsInARow"); }
        }

        private ushort marks;

        public ushort Marks
        {
            get { return marks; }
            set { marks = value; Changed("Marks"); }
        }

        private short bigTitles;

        public short BigTitles
        {
            get { return bigTitles; }
            set { bigTitles = value; Changed("BigTitles"); }
        }

        private byte seasonSuccess;

        public byte SeasonSuccess
        {
            get { return seasonSuccess; }
            set { seasonSuccess = value; Changed("SeasonSuccess"); }
        }

        private byte credit;

        public byte Credit
        {
            get { return credit; }
            set { credit = value; Changed("Credit"); }
        }

        private byte demotionReasons;

        public byte DemotionReasons
        {
            get { return demotionReasons; }
            set { demotionReasons = value; Changed("DemotionReasons"); }
        }

        private byte dismissalsLastSeason;

        public byte DismissalsLastSeason
        {
            get { return dismissalsLastSeason; }
            set { dismissalsLastSeason = value; Changed("DismissalsLastSeason"); }
        }

        private byte dismissalsThisSeason;

        public byte DismissalsThisSeason
        {
            get { return dismissalsThisSeason; }
            set { dismissalsThisSeason = value; Changed("DismissalsThisSeason"); }
        }

        private byte resignationsLastSeason;

        public byte ResignationsLastSeason
        {
            get { return resignationsLastSeason; }
            set { resignationsLastSeason = value; Changed("ResignationsLastSeason"); }
        }

        private byte resignationsThisSeason;

        public byte ResignationsThisSeason
        {
            get { return resignationsThisSeason; }
            set { resignationsThisSeason = value; Changed("ResignationsThisSeason"); }
        }

        private short seriesPoints;

        public short SeriesPoints
        {
            get { return seriesPoints; }
            set { seriesPoints = value; Changed("SeriesPoints"); }
        }

        private short lastChangeHalfWeek;

        public short LastChangeHalfWeek
        {
            get { return lastChangeHalfWeek; }
            set { lastChangeHalfWeek = value; Changed("LastChangeHalfWeek"); }
        }

        private short lastChangeSeason;

        public short LastChangeSeason
        {
            get { return lastChangeSeason; }
            set { lastChangeSeason = value; Changed("LastChangeSeason"); }
        }

        private byte refereeOutbursts;

        public byte RefereeOutbursts
        {
            get { return refereeOutbursts; }
            set { refereeOutbursts = value; Changed("RefereeOutbursts"); }
        }

        private uint flags;

        public uint Flags
        {
            get { return flags; }
            set { flags = value; Changed("Flags"); }
        }

        public bool HasSabotage { get; set; }

        private bool stopSabotage;

        public bool StopSabotage
        {
            get { return stopSabotage; }
            set { stopSabotage = value; Changed("StopSabotage"); }
        }

        public short NaturalisationTalks { get; set; }

        public int NaturalisationRefusals { get; set; }

        private bool resetNaturalisation;

        public bool ResetNaturalisation
        {
            get { return resetNaturalisation; }
            set { resetNaturalisation = value; Changed("ResetNaturalisation"); }
        }

        /// <summary>
        /// True when any bit of mask is set, not necessarily all of them: marks 0x0005 with mask
        /// 0x0006 returns true.
        /// </summary>
        public bool HasMark(ushort mask) { return (marks & mask) != 0; }

        public void SetMark(ushort mask, bool on)
        {
            // Sets or clears the mask bits and writes through Marks so the change is notified. For
            // example, marks 0x0005 with mask 0x0004 and on false becomes 0x0001.
            Marks = (ushort)(on ? marks | mask : marks & ~mask);
        }

        /// <summary>
        /// Same any-bit test as HasMark, applied to the 32-bit flags.
        /// </summary>
        public bool HasFlag(uint mask) { return (flags & mask) != 0; }

        public void SetFlag(uint mask, bool on)
        {
            // Writes through Flags; clearing ANDs with the complement of mask, so bits outside
            // mask stay as they were.
            Flags = on ? flags | mask : flags & ~mask;
        }

        /// <summary>
        /// Clears the demotion, dismissal, resignation and promotion tallies, and sets
        /// LastChangeSeason to the season before currentSeason. It also sets mark 0x0200, sets
        /// WinStreak to 24 and raises Unbeaten to at least 37. Every write goes through a property
        /// setter, so each raises its notification.
        /// </summary>
        public void PrepareLevelUp(short currentSeason)
        {
            DemotionReasons = 0;
            // The chained assignment sets the this-season count first, then the last-season count;
            // both notify.
            DismissalsLastSeason = DismissalsThisSeason = 0;
            ResignationsLastSeason = ResignationsThisSeason = 0;
            // currentSeason 5 stores 4; currentSeason 0 stores -1.
            LastChangeSeason = (short)(currentSeason - 1);
            PromotionsInARow = 0;
            SetMark(0x0200, true);
            WinStreak = 24;
            // Keeps a higher value: Unbeaten 50 stays 50, while Unbeaten 10 becomes 37.
            Unbeaten = System.Math.Max(Unbeaten, (short)37);
        }
    }
}
