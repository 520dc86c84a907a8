/*
 * Holds one championship tip: a country, a stake, a club id and odds. Every setter except Country
 * raises PropertyChanged under its own property name, so bound views refresh when stake, club or
 * odds change.
 */
using System.ComponentModel;

namespace ObmeLia.Model
{
    public class ChampionTip : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Country is a plain auto-property and raises no change notification, unlike the three
        /// properties below.
        /// </summary>
        public PlayerEnums.Country Country { get; set; }

        private int stake;
        public int Stake
        {
            get { return stake; }
            set
            {
                stake = value;
                OnPropertyChanged("Stake");
            }
        }

        private ushort clubId;
        public ushort ClubId
        {
            get { return clubId; }
            set
            {
                clubId = value;
                OnPropertyChanged("ClubId");
            }
        }

        private short odds;
        public short Odds
        {
            get { return odds; }
            set
            {
                odds = value;
                OnPropertyChanged("Odds");
            }
        }
    }
}
