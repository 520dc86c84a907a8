using System.ComponentModel;

namespace ObmeLia.Model
{
    public class ClubLoan : INotifyPropertyChanged
    {
        /// <summary>
        /// Loan lengths in years. Term and Rates are indexed into this table.
        /// </summary>
        public static readonly int[] TermYears = { 1, 2, 5 };

        private int amount;

        public int Amount
        {
            get { return amount; }
            set
            {
                amount = value;
                OnPropertyChanged("Amount");
            }
        }

        private byte term;                // index into TermYears

        public byte Term
        {
            get { return term; }
            set
            {
                // Clamped to the last term, so values above 2 become 2.
                term = (byte)System.Math.Min(value, TermYears.Length - 1);
                OnPropertyChanged("Term");
                // Rate reads the entry for the current term, so it changes with the term.
                OnPropertyChanged("Rate");
            }
        }

        // the display rate; the stored rates are in hundredths
        public decimal Rate
        {
            get { return Rates[term] / (decimal)100.0; }
            set
            {
                // Clamped to the short range in hundredths, then rounded to even. For example,
                // 3.125 stores 312.
                Rates[term] = (short)System.Math.Round(System.Math.Max((decimal)-327.68, System.Math.Min((decimal)327.67, value)) * 100);
                OnPropertyChanged("Rate");
            }
        }

        private bool cancellable;

        public bool Cancellable
        {
            get { return cancellable; }
            set
            {
                cancellable = value;
                OnPropertyChanged("Cancellable");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public int Slot { get; set; } = -1;

        public short[] Rates { get; } = new short[TermYears.Length];      // cancellability-dependent rate table

        /// <summary>
        /// Fields are set directly, so no change events fire during construction. Each rate is 150
        /// hundredths lower for a non-cancellable loan and 25 lower for each longer term: baseRate
        /// 800, not cancellable, gives 650, 625, 600.
        /// </summary>
        public static ClubLoan New(int amount, byte term, bool cancellable, short baseRate)
        {
            short discount = (short)(cancellable ? 0 : 150);
            ClubLoan loan = new ClubLoan()
            {
                amount = amount,
                term = term,
                cancellable = cancellable
            };

            for (int t = 0; t < TermYears.Length; t++)
            {
                loan.Rates[t] = (short)(baseRate - discount - t * 25);
            }

            return loan;
        }
    }

    public class ClubInvestment : INotifyPropertyChanged
    {
        public static readonly string[] KindNames = { "Tagesgeld", "Kostol & Any", "Windig & Schnellweg", "Dipl. Kfm. Sorglos", "Mme Véronique" };

        private byte kind;

        public byte Kind
        {
            get { return kind; }
            set
            {
                // Read before the kind changes so that the displayed value stays the same across
                // the switch.
                int current = Value;

                kind = value;
                IndexAtPurchase = (short)CurrentIndex;
                Base = current;
                OnPropertyChanged("Kind");
            }
        }

        public string KindName
        {
            get
            {
                // Kinds without a name show as "Art n".
                return kind < KindNames.Length ? KindNames[kind] : string.Format("Art {0}", kind);
            }
        }

        private int principal;            // the paid-in sum

        public int Principal
        {
            get { return principal; }
            set
            {
                principal = value;
                OnPropertyChanged("Principal");
            }
        }

        private int baseValue;            // value at the last index re-anchoring

        public int Base
        {
            get { return baseValue; }
            set
            {
                baseValue = value;
                // Only Value is raised, since Base is what it scales.
                OnPropertyChanged("Value");
            }
        }

        public short IndexAtPurchase { get; set; }

        public int CurrentIndex
        {
            // A kind beyond the index table reads 0.
            get { return kind < KindIndices.Length ? KindIndices[kind] : 0; }
        }

        // Displayed value: base value scaled by current/at-purchase index.
        public int Value
        {
            get
            {
                // Base × current / purchase index, computed in long and clamped to int. Base 10000
                // bought at 1000, now 1100, gives 11000. With purchase index 0 the base is
                // returned.
                return IndexAtPurchase != 0 ? (int)System.Math.Max(int.MinValue, System.Math.Min(int.MaxValue, (long)baseValue * CurrentIndex / IndexAtPurchase)) : baseValue;
            }
            set
            {
                // Inverse scaling: setting 11000 at index 1100 bought at 1000 stores 10000.
                // Integer division can make the value read back one unit low.
                Base = (IndexAtPurchase == 0 || CurrentIndex == 0 ? value : (int)System.Math.Max(int.MinValue, System.Math.Min(int.MaxValue, (long)value * IndexAtPurchase / CurrentIndex)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public int Slot { get; set; } = -1;

        public int[] KindIndices { get; set; } = new int[KindNames.Length];

        public static ClubInvestment New(byte kind, int amount, int[] kindIndices)
        {
            // Fields are set directly, so no events fire. KindIndices is the caller's array
            // itself, so later changes to it move Value.
            ClubInvestment investment = new ClubInvestment()
            {
                KindIndices = kindIndices,
                principal = amount,
                kind = kind,
            };

            investment.IndexAtPurchase = (short)investment.CurrentIndex;
            investment.baseValue = amount;

            return investment;
        }
    }
}
