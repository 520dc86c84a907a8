/*
 * Defines editable cost settings: GameCosts holds statistics and computer prices plus bindable
 * lists of law-firm fees and investment indices. Every money setter except InvestmentIndex.Value
 * passes the amount through GameCosts.InUnits, so stored values are whole multiples of their unit,
 * and each setter raises PropertyChanged. The DisplayName and ReadOnly attributes supply German
 * labels and a read-only marker for UI that reads component-model attributes, such as a property
 * grid.
 */
using System.ComponentModel;

namespace ObmeLia.Model
{
    public class LawFirmFee : INotifyPropertyChanged
    {
        public const int Unit = 1000;

        public event PropertyChangedEventHandler PropertyChanged;

        private int redCard;

        [DisplayName("Rote Karte (DM)")]
        public int RedCard
        {
            get { return redCard; }
            // Rounded to whole thousands through InUnits, so 2499 is stored as 2000 and 2500 as
            // 3000.
            set { redCard = GameCosts.InUnits(value, Unit); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RedCard")); }
        }

        private int other;

        [DisplayName("Sonstiges (DM)")]
        public int Other
        {
            get { return other; }
            set { other = GameCosts.InUnits(value, Unit); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Other")); }
        }

        [DisplayName("Kanzlei"), ReadOnly(true)]
        public string Name { get; set; }
    }

    public class GameCosts : INotifyPropertyChanged
    {
        public const int StatisticsUnit = 10000;
        public const int ComputerUnit = 100000;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // Rounds a DM amount to the given block unit, capped at 32767 units.
        public static int InUnits(int amount, int unit)
        {
            // Divides, rounds halves away from zero, clamps the unit count to between 0 and the
            // smaller of 32767 and int.MaxValue / unit, then multiplies back. For example,
            // 1,234,500 in units of 1000 gives 1,235,000, and negative amounts give 0. With
            // ComputerUnit the cap is 21474 units.
            return (int)System.Math.Max(0, System.Math.Min(System.Math.Min(32767, int.MaxValue / unit), System.Math.Round((double)amount / unit, System.MidpointRounding.AwayFromZero))) * unit;
        }

        private int smallStatistics;

        public int SmallStatistics
        {
            get { return smallStatistics; }
            set { smallStatistics = InUnits(value, StatisticsUnit); OnPropertyChanged("SmallStatistics"); }
        }

        private int largeStatistics;

        public int LargeStatistics
        {
            get { return largeStatistics; }
            set { largeStatistics = InUnits(value, StatisticsUnit); OnPropertyChanged("LargeStatistics"); }
        }

        private int computer;

        public int Computer
        {
            get { return computer; }
            set { computer = InUnits(value, ComputerUnit); OnPropertyChanged("Computer"); }
        }

        public BindingList<LawFirmFee> LawFirms { get; } = new BindingList<LawFirmFee>();
        /// <summary>
        /// BindingList turns PropertyChanged events from these items into ListChanged events, since
        /// both item types implement INotifyPropertyChanged.
        /// </summary>
        public BindingList<InvestmentIndex> Indices { get; } = new BindingList<InvestmentIndex>();
    }

    public class InvestmentIndex : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int value;

        [DisplayName("Index (Start 1000)")]
        public int Value
        {
            get { return value; }
            // Stored as given, without any unit rounding.
            set { this.value = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value")); }
        }

        [DisplayName("Anbieter"), ReadOnly(true)]
        public string Name { get; set; }
    }
}
