/*
 * Describes one of three national-team friendly slots: Index picks the fixed day from Days, while
 * Opponent and AtHome are editable and raise notifications.
 */
using System.ComponentModel;

namespace ObmeLia.Model
{
    public class NationalFriendly : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // Days of the three friendly slots.
        public static readonly short[] Days = { 0x65, 0xa4, 0xdc };

        /// <summary>
        /// Index raises no notification, and Day is read-only with no notification of its own.
        /// </summary>
        public int Index { get; set; }

        public short Day
        {
            // Index must be 0..2; any other value makes Day throw IndexOutOfRangeException.
            get { return Days[Index]; }
        }

        private PlayerEnums.Country opponent;

        public PlayerEnums.Country Opponent
        {
            get { return opponent; }
            set
            {
                opponent = value;
                OnPropertyChanged("Opponent");
            }
        }

        private bool atHome;

        public bool AtHome
        {
            get { return atHome; }
            set
            {
                atHome = value;
                OnPropertyChanged("AtHome");
            }
        }

        /// <summary>
        /// Auto-property with no change notification.
        /// </summary>
        public bool IsLocked { get; set; }
    }
}
