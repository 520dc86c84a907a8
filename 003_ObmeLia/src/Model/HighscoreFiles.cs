using System;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace ObmeLia.Model
{
    /// <summary>
    /// Die Highscore-Dateien im Ordner des Spiels: je Liste eine Datei mit festen Einträgen,
    /// dazu die Saisonrekorde. Die Einträge lesen und schreiben ihre Felder direkt in den Bytes
    /// der Dateien; Bytes, die kein Feld nennt, werden unverändert zurückgeschrieben.
    /// </summary>
    public sealed class HighscoreFiles
    {
        /// <summary>
        /// Not known from the code: the titles of the game's highscore lists, one per file in
        /// ListFiles and in the same order. The view gives the last list its own columns (Alter,
        /// Saisons).
        /// </summary>
        public static readonly string[] ListNames = { "Highscores", "Rekordmanager" };

        /// <summary>
        /// Not known from the code: the file names of the highscore lists in the game folder; they
        /// must match the game's files, one per entry of ListNames.
        /// </summary>
        internal static readonly string[] ListFiles = { "hiscore.dat", "hiscore2.dat" };

        /// <summary>
        /// Not known from the code: the file of the season records; it must match the game's file.
        /// </summary>
        internal const string SeasonRecordFile = "rekorde.dat";

        /// <summary>
        /// Not known from the code: places per list and the layout of one place, which must match
        /// the game's files. First and last name have the widths of a manager's name in the
        /// save game (10 and 16 bytes, ISO-8859-1, zero-terminated); the date is text.
        /// </summary>
        internal const int EntriesPerList = 10;
        internal const int EntrySize = 46;
        internal const int FirstnameOffset = 0;
        internal const int FirstnameLength = 10;
        internal const int LastnameOffset = 10;
        internal const int LastnameLength = 16;
        internal const int YearsOffset = 26;
        internal const int SeasonsOffset = 28;
        internal const int PointsOffset = 30;
        internal const int LevelOffset = 34;
        internal const int DateOffset = 35;
        internal const int DateLength = 11;

        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        private readonly byte[][] lists;
        private readonly byte[] records;

        private HighscoreFiles(string folder, byte[][] lists, byte[] records)
        {
            Folder = folder;
            this.lists = lists;
            this.records = records;
        }

        public string Folder { get; private set; }

        /// <summary>
        /// A game folder holds every highscore file; null is none.
        /// </summary>
        public static bool IsGameFolder(string folder)
        {
            if (folder == null)
            {
                return false;
            }
            foreach (string name in ListFiles)
            {
                if (!File.Exists(Path.Combine(folder, name)))
                {
                    return false;
                }
            }
            return File.Exists(Path.Combine(folder, SeasonRecordFile));
        }

        /// <summary>
        /// Throws ArgumentException for a folder that is not a game folder and IOException for a
        /// file that cannot be read or has the wrong size.
        /// </summary>
        public static HighscoreFiles Load(string folder)
        {
            if (!IsGameFolder(folder))
            {
                throw new ArgumentException(String.Format("Im Ordner {0} liegen keine Highscores von Anstoss 2 Gold.", folder));
            }
            var lists = new byte[ListFiles.Length][];
            for (int i = 0; i < ListFiles.Length; i++)
            {
                lists[i] = Read(folder, ListFiles[i], EntriesPerList * EntrySize);
            }
            return new HighscoreFiles(folder, lists, Read(folder, SeasonRecordFile, SeasonRecord.Count * SeasonRecord.Size));
        }

        private static byte[] Read(string folder, string name, int size)
        {
            byte[] content = File.ReadAllBytes(Path.Combine(folder, name));
            if (content.Length != size)
            {
                throw new IOException(String.Format("Die Datei {0} ist beschädigt.", name));
            }
            return content;
        }

        /// <summary>
        /// Each call builds new entries over the same bytes, so edits show in every list made.
        /// </summary>
        public BindingList<HighscoreEntry> Entries(int index)
        {
            var entries = new BindingList<HighscoreEntry>();
            for (int place = 0; place < EntriesPerList; place++)
            {
                entries.Add(new HighscoreEntry(lists[index], place));
            }
            return entries;
        }

        public BindingList<SeasonRecord> SeasonRecords()
        {
            var result = new BindingList<SeasonRecord>();
            for (int index = 0; index < SeasonRecord.Count; index++)
            {
                result.Add(new SeasonRecord(records, index));
            }
            return result;
        }

        public void Save()
        {
            for (int i = 0; i < ListFiles.Length; i++)
            {
                File.WriteAllBytes(Path.Combine(Folder, ListFiles[i]), lists[i]);
            }
            File.WriteAllBytes(Path.Combine(Folder, SeasonRecordFile), records);
        }

        #region field helper

        internal static string Text(byte[] data, int offset, int length)
        {
            // The text ends at the first zero byte, or fills the field when there is none.
            int end = Array.IndexOf(data, (byte)0, offset, length);
            return Latin1.GetString(data, offset, (end < 0 ? offset + length : end) - offset);
        }

        /// <summary>
        /// As SaveGameEntry.SetText: trimmed, at most length - 1 characters, the rest of the field
        /// zero-filled.
        /// </summary>
        internal static void SetText(byte[] data, int offset, int length, string value)
        {
            byte[] text = Latin1.GetBytes((value ?? String.Empty).Trim());
            if (text.Length > length - 1)
            {
                throw new ArgumentException(String.Format("Höchstens {0} Zeichen.", length - 1));
            }
            Array.Clear(data, offset, length);
            Array.Copy(text, 0, data, offset, text.Length);
        }

        internal static void Put(byte[] data, int offset, byte[] value)
        {
            Array.Copy(value, 0, data, offset, value.Length);
        }

        #endregion
    }

    /// <summary>Ein Platz einer Highscore-Liste.</summary>
    public sealed class HighscoreEntry
    {
        private readonly byte[] data;
        private readonly int offset;

        internal HighscoreEntry(byte[] data, int place)
        {
            this.data = data;
            this.offset = place * HighscoreFiles.EntrySize;
            Rank = place + 1;
        }

        public int Rank { get; private set; }

        public string Firstname
        {
            get { return HighscoreFiles.Text(data, offset + HighscoreFiles.FirstnameOffset, HighscoreFiles.FirstnameLength); }
            set { HighscoreFiles.SetText(data, offset + HighscoreFiles.FirstnameOffset, HighscoreFiles.FirstnameLength, value); }
        }

        public string Lastname
        {
            get { return HighscoreFiles.Text(data, offset + HighscoreFiles.LastnameOffset, HighscoreFiles.LastnameLength); }
            set { HighscoreFiles.SetText(data, offset + HighscoreFiles.LastnameOffset, HighscoreFiles.LastnameLength, value); }
        }

        public ushort Years
        {
            get { return BitConverter.ToUInt16(data, offset + HighscoreFiles.YearsOffset); }
            set { HighscoreFiles.Put(data, offset + HighscoreFiles.YearsOffset, BitConverter.GetBytes(value)); }
        }

        public ushort Seasons
        {
            get { return BitConverter.ToUInt16(data, offset + HighscoreFiles.SeasonsOffset); }
            set { HighscoreFiles.Put(data, offset + HighscoreFiles.SeasonsOffset, BitConverter.GetBytes(value)); }
        }

        public int Points
        {
            get { return BitConverter.ToInt32(data, offset + HighscoreFiles.PointsOffset); }
            set { HighscoreFiles.Put(data, offset + HighscoreFiles.PointsOffset, BitConverter.GetBytes(value)); }
        }

        public byte Level
        {
            get { return data[offset + HighscoreFiles.LevelOffset]; }
            set { data[offset + HighscoreFiles.LevelOffset] = value; }
        }

        public string Date
        {
            get { return HighscoreFiles.Text(data, offset + HighscoreFiles.DateOffset, HighscoreFiles.DateLength); }
            set { HighscoreFiles.SetText(data, offset + HighscoreFiles.DateOffset, HighscoreFiles.DateLength, value); }
        }
    }
}
