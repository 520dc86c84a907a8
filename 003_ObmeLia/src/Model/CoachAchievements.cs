/*
 * Keeps twelve short achievement counters, each paired by index with a record offset in Offsets
 * and a label in Names.
 */
using System.ComponentModel;

namespace ObmeLia.Model
{
    public class CoachAchievements : INotifyPropertyChanged
    {
        public CoachAchievements()
        {
            // Sizes the counters from Offsets, so all three tables share one index; every counter
            // starts at 0.
            Counters = new short[Offsets.Length];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The index must be 0..11. The notification carries the label from Names, which contains
        /// spaces and is not a C# property name, so listeners must match on that string.
        /// </summary>
        public void Set(int index, short value)
        {
            Counters[index] = value;
            OnPropertyChanged(Names[index]);
        }

        public short[] Counters { get; }

        // The 12 achievement counters and their record offsets.
        internal static readonly uint[] Offsets = new uint[]
        {
            0,      // Meister
            16,     // UEFA-Cup erreicht
            12,     // Aufstiege
            14,     // Abstiege
            4,      // Pokalsiege
            6,      // Pokalfinale verloren
            2,      // Europapokale
            8,      // Supercups
            10,     // Europ. Supercup/Weltcup
            1548,   // Weltmeister
            1550,   // Europameister
            422     // Entlassungen
        };

        // Property names of the counters.
        public static readonly string[] Names =
        {
            "Meister",
            "UEFA-Cup erreicht",
            "Aufstiege",
            "Abstiege",
            "Pokalsiege",
            "Pokalfinale verloren",
            "Europapokale",
            "Supercups",
            "Europ. Supercup/Weltcup",
            "Weltmeister",
            "Europameister",
            "Entlassungen"
        };
    }
}
