using System;

namespace ObmeLia.Model
{
    /// <summary>
    /// Ein Saisonrekord: Wert, bei manchen Rekorden ein Zweitwert (Gegentore oder Spiele),
    /// Manager und Datum.
    /// </summary>
    public sealed class SeasonRecord
    {
        /// <summary>
        /// Not known from the code: the game's season records in file order, and which of them
        /// carry a second value; both must match the game's record file.
        /// </summary>
        private static readonly string[] Names = { "Meiste Punkte", "Meiste Tore", "Höchster Sieg" };
        private static readonly bool[] SecondValues = { false, true, true };

        internal static readonly int Count = Names.Length;

        /// <summary>
        /// Not known from the code: the layout of one record, which must match the game's file.
        /// The manager's name has the width of first plus last name of a highscore place.
        /// </summary>
        internal const int Size = 45;
        private const int ValueOffset = 0;
        private const int SecondValueOffset = 4;
        private const int ManagerOffset = 8;
        private const int ManagerLength = 26;
        private const int DateOffset = 34;
        private const int DateLength = 11;

        private readonly byte[] data;
        private readonly int index;
        private readonly int offset;

        internal SeasonRecord(byte[] data, int index)
        {
            this.data = data;
            this.index = index;
            this.offset = index * Size;
        }

        public string Name
        {
            get { return Names[index]; }
        }

        public bool HasSecondValue
        {
            get { return SecondValues[index]; }
        }

        public int Value
        {
            get { return BitConverter.ToInt32(data, offset + ValueOffset); }
            set { HighscoreFiles.Put(data, offset + ValueOffset, BitConverter.GetBytes(value)); }
        }

        public int SecondValue
        {
            get { return BitConverter.ToInt32(data, offset + SecondValueOffset); }
            set { HighscoreFiles.Put(data, offset + SecondValueOffset, BitConverter.GetBytes(value)); }
        }

        public string Manager
        {
            get { return HighscoreFiles.Text(data, offset + ManagerOffset, ManagerLength); }
            set { HighscoreFiles.SetText(data, offset + ManagerOffset, ManagerLength, value); }
        }

        public string Date
        {
            get { return HighscoreFiles.Text(data, offset + DateOffset, DateLength); }
            set { HighscoreFiles.SetText(data, offset + DateOffset, DateLength, value); }
        }
    }
}
