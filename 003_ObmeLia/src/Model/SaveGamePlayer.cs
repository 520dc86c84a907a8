/*
 * Turns one fixed-size person record inside the loaded save game image into editable properties,
 * and converts the stored date and counter values into relative figures such as days or years.
 * SaveGameCalendar reads the game's current year, start year, day counter, days per year and
 * global counter once, and uses its calendar table to turn day numbers into a year and day of
 * year. Each SaveGamePlayer finds its record by id and reads and writes fields through base-class
 * helpers at record-relative offsets, with display and category attributes for a property editor.
 * Age, injury, vulnerability and contract values go through the shared calendar instance, so the
 * calendar must be built before any player.
 */
using ObmeLia.Controller;
using ObmeLia.View;
using System;
using System.ComponentModel;
using System.Linq;

namespace ObmeLia.Model
{
    /// <summary>
    /// Datumsrechnung des Spiels: Jahr, Starteinheit, Tageszähler und Taktgeber des Spielstands
    /// sowie die Kalendertabelle, die Tageszahlen auf Jahr und Tag des Jahres abbildet.
    /// </summary>
    internal sealed class SaveGameCalendar
    {
        /// <summary>
        /// Kept so that DateOf can read calendar table entries on demand. Only the five counters
        /// below are snapshots; table entries are read fresh on every call.
        /// </summary>
        private readonly SaveGameFile file;

        /// <summary>
        /// The five values are read once here. Later writes to those offsets are not seen by this
        /// instance, so every player computation that uses Year, DayCounter or GlobalCounter works
        /// from these snapshots.
        /// </summary>
        public SaveGameCalendar(SaveGameFile file)
        {
            this.file = file;
            Year = file.ReadInt16(Settings.RamBegin + Settings.AgeReferenceYearOffset);
            StartYear = file.ReadInt16(Settings.RamBegin + Settings.StartYearOffset);
            DayCounter = file.ReadInt16(Settings.RamBegin + Settings.DayCounterOffset);
            DaysPerYear = file.ReadInt16(Settings.RamBegin + Settings.DaysPerYearOffset);
            GlobalCounter = file.ReadInt16(Settings.RamBegin + Settings.GlobalCounterOffset);
        }

        public short Year { get; }
        public short StartYear { get; }
        public short DayCounter { get; }
        public short DaysPerYear { get; }
        public short GlobalCounter { get; }

        /// <summary>
        /// Jahr und Tag des Jahres zu einer Tageszahl – oder <c>null</c>, wenn der Spielstand
        /// für diese Zahl keinen Datensatz führt.
        /// </summary>
        public Tuple<Int16, Int16> DateOf(Int32 dayCounter)
        {
            // Each table entry is 4 bytes: a 16-bit year followed by a 16-bit day of year.
            // Example: day number 10 gives table offset 40, with the year at +40 and the day at
            // +42.
            var address = Settings.RamBegin + Settings.CalendarTableOffset + (UInt32)dayCounter * 4;
            // The negative case returns before any read, so the wrapped unsigned address of a
            // negative number is never used. Contains makes sure all 4 entry bytes lie inside the
            // file.
            if (dayCounter < 0 || !file.Contains(address, 4))
                return null;
            var year = file.ReadInt16(address);
            // A year of 0 marks an unused slot and is reported as null, the same as a missing
            // entry.
            return year == 0 ? null : Tuple.Create(year, file.ReadInt16(address + 2));
        }

        /// <summary>Das in der Kalendertabelle eingetragene heutige Datum.</summary>
        public DateTime? Today
        {
            get
            {
                var date = DateOf(DayCounter);
                // The day of year counts from zero, so it is added to 1 January. Example: (2024,
                // 31) gives 1 February 2024, and day 0 gives 1 January. Years below 1 and days
                // outside 0..365 give null instead of an exception.
                return date == null || date.Item1 < 1 || date.Item2 < 0 || date.Item2 > 365 ? (DateTime?)null :
                       new DateTime(date.Item1, 1, 1).AddDays(date.Item2);
            }
        }

        /// <summary>
        /// Tage bis zu einem Endzeitpunkt (gespeichert als Jahrgang + Tag des Jahres); 0, wenn
        /// der Endzeitpunkt nicht in der Zukunft liegt.
        /// </summary>
        public UInt16 InjuredDaysFromEndDate(Int16 endYear, Int16 endDayOfYear)
        {
            // This also covers a cleared end date (year 0) whenever StartYear is positive, so an
            // uninjured player reads as 0.
            if (endYear < StartYear)
                return 0;
            // This assumes every year has DaysPerYear days and that DayCounter counts from the
            // start of StartYear. Example: StartYear 2000, DaysPerYear 365, DayCounter 400 and end
            // (2001, 50) give 365 + 50 − 400 = 15.
            var days = (endYear - StartYear) * DaysPerYear + endDayOfYear - DayCounter;
            return days < 0 ? (UInt16)0 : unchecked((UInt16)days);
        }

        /// <summary>
        /// Wartezeit bis zum Endzählerstand des Taktgebers; 0, wenn kein Endzählerstand gesetzt ist.
        /// </summary>
        public Byte VulnerableTicksFromEndValue(UInt16 endValue) =>
            endValue == 0 ? (Byte)0 : (Byte)(endValue - GlobalCounter);

        /// <summary>Endzählerstand einer Wartezeit in Takten.</summary>
        public UInt16 VulnerableEndValueForTicks(Byte ticks) =>
            ticks == 0 ? (UInt16)0 : unchecked((UInt16)(GlobalCounter + ticks));
    }

    /// <summary>Eine Person im Datenbestand des Spiels.</summary>
    [DefaultProperty("Lastname")]
    public sealed class SaveGamePlayer : SaveGameEntry
    {
        public const Int32 RecordCount = 15006;
        /// <summary>
        /// SetName enforces these limits after trimming. The record itself holds only a 16-bit name
        /// id per name, not the characters.
        /// </summary>
        public const Int32 FirstnameLength = 9;
        public const Int32 LastnameLength = 15;

        /// <summary>Doping-Bits im Sperren-Feld (Bits 0–3) und der beim Dopen gesetzte Wert.</summary>
        private const Byte DopingBits = 0x0F;
        /// <summary>
        /// Bits 2 and 3. Doped uses this only when none of the four doping bits is already set.
        /// </summary>
        private const Byte DopingSetValue = 0x0C;

        /// <summary>
        /// The same calendar converts the stored birth year, injury end date, vulnerability end
        /// value and contract years into the values this class shows.
        /// </summary>
        private readonly SaveGameCalendar calendar;

        /// <summary>
        /// The base class receives the record address from AddressOf, so the id fixes which bytes
        /// every property below touches.
        /// </summary>
        internal SaveGamePlayer(SaveGameFile file, SaveGameCalendar calendar, UInt16 id) :
            base(file, AddressOf(id))
        {
            this.calendar = calendar;
            Id = id;
        }

        /// <summary>
        /// Records are laid out back to back. Example: id 3 starts at the table offset plus three
        /// strides.
        /// </summary>
        internal static UInt32 AddressOf(UInt16 id) =>
            Settings.RamBegin + Settings.PlayerRecordTableOffset + id * Settings.PlayerRecordStride;

        // Allgemein
        [DisplayName("ID"), ReadOnly(true), SaveGameCategory("Allgemein")] public UInt16 Id { get; }
        /// <summary>
        /// A record counts as used as soon as either name id is non-zero. Both ids zero means an
        /// empty slot.
        /// </summary>
        [Browsable(false)] public Boolean IsUsed => U16(0u) != 0 || U16(2u) != 0;
        /// <summary>
        /// Trim removes the joining space when one of the names is empty.
        /// </summary>
        public override string ToString() => (Firstname + " " + Lastname).Trim();

        [DisplayName("Vorname"), SaveGameCategory("Allgemein")]
        public String Firstname { get => File.GetName(U16(0u)); set => SetName(0u, value, FirstnameLength, "Firstname"); }
        [DisplayName("Nachname"), SaveGameCategory("Allgemein")]
        public String Lastname { get => File.GetName(U16(2u)); set => SetName(2u, value, LastnameLength, "Lastname"); }
        /// <summary>
        /// All checks run before File.AddName, so invalid input never adds anything to the file's
        /// name store. A null value is treated like an empty string and is rejected.
        /// </summary>
        private void SetName(UInt32 offset, String value, Int32 maxLength, String name)
        {
            value = (value ?? String.Empty).Trim();
            if (value.Length == 0)
                throw new ArgumentException("Der Name darf nicht leer sein.");
            if (value.Length > maxLength)
                throw new ArgumentException($"Höchstens {maxLength} Zeichen.");
            // A negative id means the name store has no room. In that case the exception leaves
            // the record's old name id in place.
            var id = File.AddName(value);
            if (id < 0)
                throw new ArgumentException("Der Namensbestand des Spielstands ist voll.");
            SetU16(offset, (UInt16)id, name);
        }
        // Gespeichert ist der Geburtsjahrgang; das Alter bezieht sich auf das aktuelle Jahr des Spielstands.
        [DisplayName("Alter"), SaveGameCategory("Allgemein")]
        public Byte Age { get => (Byte)(calendar.Year - U16(Settings.PlayerRecordAgeOffset)); set { Check(value, 1, 99); SetU16(Settings.PlayerRecordAgeOffset, (UInt16)(calendar.Year - value), "Age"); } }
        [DisplayName("Stärke"), SaveGameCategory("Allgemein")]
        public Byte Level { get => B(Settings.PlayerRecordLevelOffset); set => SetB(Settings.PlayerRecordLevelOffset, value, "Level"); }
        [DisplayName("Position"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Allgemein")]
        public PlayerEnums.Position Position { get => (PlayerEnums.Position)B(Settings.PlayerRecordPositionOffset); set => SetB(Settings.PlayerRecordPositionOffset, (Byte)value, nameof(Position)); }
        /// <summary>
        /// The two secondary positions are the two bytes right after the main position.
        /// </summary>
        [DisplayName("Nebenposition 1"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Allgemein")]
        public PlayerEnums.Position SecondaryPosition1 { get => (PlayerEnums.Position)B(Settings.PlayerRecordPositionOffset + 1u); set => SetB(Settings.PlayerRecordPositionOffset + 1u, (Byte)value, nameof(SecondaryPosition1)); }
        [DisplayName("Nebenposition 2"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Allgemein")]
        public PlayerEnums.Position SecondaryPosition2 { get => (PlayerEnums.Position)B(Settings.PlayerRecordPositionOffset + 2u); set => SetB(Settings.PlayerRecordPositionOffset + 2u, (Byte)value, nameof(SecondaryPosition2)); }
        /// <summary>
        /// Only the low 7 bits hold the country. The setter reads the current byte, keeps bit 7
        /// (0x80), and replaces only the lower 7 bits with the new value.
        /// </summary>
        [DisplayName("Nationalität"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Allgemein")]
        public PlayerEnums.Country Nationality { get => (PlayerEnums.Country)(Byte)(B(Settings.PlayerRecordNationalityOffset) & 0x7F); set => SetB(Settings.PlayerRecordNationalityOffset, (Byte)((B(Settings.PlayerRecordNationalityOffset) & 0x80) | ((Byte)value & 0x7F)), nameof(Nationality)); }
        /// <summary>
        /// Values outside 0..99 are passed to Check before the write, and Check receives the limits
        /// 0 and 99.
        /// </summary>
        [DisplayName("Rückennummer"), SaveGameCategory("Allgemein")]
        public Byte Jersey { get => B(Settings.PlayerRecordJerseyOffset); set { Check(value, 0, 99); SetB(Settings.PlayerRecordJerseyOffset, value, nameof(Jersey)); } }
        [DisplayName("Hautfarbe"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Allgemein")]
        public PlayerEnums.SkinColor SkinColor { get => (PlayerEnums.SkinColor)B(Settings.PlayerRecordSkinColorOffset); set => SetB(Settings.PlayerRecordSkinColorOffset, (Byte)value, nameof(SkinColor)); }
        /// <summary>
        /// Hair colour is the byte right after skin colour.
        /// </summary>
        [DisplayName("Haarfarbe"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Allgemein")]
        public PlayerEnums.HairColor HairColor { get => (PlayerEnums.HairColor)B(Settings.PlayerRecordSkinColorOffset + 1u); set => SetB(Settings.PlayerRecordSkinColorOffset + 1u, (Byte)value, nameof(HairColor)); }

        // Fähigkeiten
        [DisplayName("Fähigkeiten"), Editor(typeof(FlagsEnumEditor), typeof(System.Drawing.Design.UITypeEditor)), TypeConverter(typeof(FlagsEnumConverter)), SaveGameCategory("Fähigkeiten")]
        public PlayerEnums.Skills Skills { get => (PlayerEnums.Skills)U16(Settings.PlayerRecordSkillsOffset); set => SetU16(Settings.PlayerRecordSkillsOffset, (UInt16)value, nameof(Skills)); }
        /// <summary>
        /// Weaknesses use the same flag type as Skills and are stored in the 16-bit word right
        /// after it.
        /// </summary>
        [DisplayName("Schwächen"), Editor(typeof(FlagsEnumEditor), typeof(System.Drawing.Design.UITypeEditor)), TypeConverter(typeof(FlagsEnumConverter)), SaveGameCategory("Fähigkeiten")]
        public PlayerEnums.Skills NegativeSkills { get => (PlayerEnums.Skills)U16(Settings.PlayerRecordSkillsOffset + 2u); set => SetU16(Settings.PlayerRecordSkillsOffset + 2u, (UInt16)value, nameof(NegativeSkills)); }
        [DisplayName("Eigenschaften"), Editor(typeof(FlagsEnumEditor), typeof(System.Drawing.Design.UITypeEditor)), TypeConverter(typeof(FlagsEnumConverter)), SaveGameCategory("Fähigkeiten")]
        public PlayerEnums.Personality Personality { get => (PlayerEnums.Personality)U16(Settings.PlayerRecordPersonalityOffset); set => SetU16(Settings.PlayerRecordPersonalityOffset, (UInt16)value, nameof(Personality)); }
        [DisplayName("Charakter"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Fähigkeiten")]
        public PlayerEnums.Character Character { get => (PlayerEnums.Character)B(Settings.PlayerRecordCharacterOffset); set => SetB(Settings.PlayerRecordCharacterOffset, (Byte)value, nameof(Character)); }
        [DisplayName("Gesundheitszustand"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Fähigkeiten")]
        public PlayerEnums.Health Health { get => (PlayerEnums.Health)B(Settings.PlayerRecordHealthOffset); set => SetB(Settings.PlayerRecordHealthOffset, (Byte)value, nameof(Health)); }

        // Verfassung
        [DisplayName("Form"), SaveGameCategory("Verfassung")]
        public Byte Form { get => B(Settings.PlayerRecordFormOffset); set => SetB(Settings.PlayerRecordFormOffset, value, nameof(Form)); }
        [DisplayName("Kondition"), SaveGameCategory("Verfassung")]
        public Byte Condition { get => B(Settings.PlayerRecordConditionOffset); set => SetB(Settings.PlayerRecordConditionOffset, value, nameof(Condition)); }
        [DisplayName("Frische"), SaveGameCategory("Verfassung")]
        public Byte Freshness { get => B(Settings.PlayerRecordFreshnessOffset); set => SetB(Settings.PlayerRecordFreshnessOffset, value, nameof(Freshness)); }
        [DisplayName("Verletzung"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Verfassung")]
        public PlayerEnums.Injury Injury { get => (PlayerEnums.Injury)B(Settings.PlayerRecordInjuryOffset); set => SetB(Settings.PlayerRecordInjuryOffset, (Byte)value, nameof(Injury)); }
        [DisplayName("Verletzt (Tage)"), SaveGameCategory("Verfassung")]
        public UInt16 InjuredDays
        {
            // The end date is stored as an absolute year and day of year at the end-year offset
            // and +2, and the calendar turns it into days remaining from today.
            get => calendar.InjuredDaysFromEndDate(I16(Settings.PlayerRecordInjuryEndYearOffset), I16(Settings.PlayerRecordInjuryEndYearOffset + 2u));
            set
            {
                // Zero clears the 6 bytes that begin at the injury start offset. After that the
                // getter returns 0, because the cleared end year is below StartYear.
                if (value == 0)
                {
                    // Beginn und Endtermin löschen, Merker zurücksetzen
                    File.Write(Address + Settings.PlayerRecordInjuryStartOffset, new Byte[6]);
                    // The cleared flag is reset only on this path. Setting a non-zero duration
                    // leaves it unchanged.
                    File.WriteByte(Address + Settings.PlayerRecordInjuryClearedFlagOffset, 0);
                }
                else
                {
                    // The end date comes from the calendar table, not from the getter's formula.
                    // The lookup throws before anything is written, so a failed set leaves the
                    // record unchanged. Example: DayCounter 400 plus 15 reads entry 415; if that
                    // entry is (2001, 50) and the table matches DaysPerYear 365, the getter
                    // returns 15 again.
                    var end = calendar.DateOf(calendar.DayCounter + value) ?? throw new ArgumentException("So viele Tage reicht der Kalender des Spielstands nicht.");
                    // The start value is written only when none is present, so lengthening an
                    // existing injury keeps its original start.
                    if (U16(Settings.PlayerRecordInjuryStartOffset) == 0)
                        File.WriteUInt16(Address + Settings.PlayerRecordInjuryStartOffset, unchecked((UInt16)calendar.GlobalCounter));
                    File.WriteInt16(Address + Settings.PlayerRecordInjuryEndYearOffset, end.Item1);
                    File.WriteInt16(Address + Settings.PlayerRecordInjuryEndYearOffset + 2u, end.Item2);
                }
                // The writes above go straight to File instead of through the Set helpers, so the
                // change is announced once here, after the whole update.
                OnPropertyChanged(nameof(InjuredDays));
            }
        }
        [DisplayName("Verletzungsanfällig"), SaveGameCategory("Verfassung")]
        public Byte VulnerableTicks
        {
            // The record stores the global counter value at which vulnerability ends, with 0
            // meaning none. Example: GlobalCounter 1000 and 10 ticks store 1010, which reads back
            // as 1010 − 1000 = 10.
            get => calendar.VulnerableTicksFromEndValue(U16(Settings.PlayerRecordVulnerableOffset));
            set => SetU16(Settings.PlayerRecordVulnerableOffset, calendar.VulnerableEndValueForTicks(value), nameof(VulnerableTicks));
        }
        [DisplayName("Gesperrt (Spiele)"), SaveGameCategory("Verfassung")]
        public Byte RedCardBannedMatches { get => B(Settings.PlayerRecordBannedOffset); set => SetB(Settings.PlayerRecordBannedOffset, value, nameof(RedCardBannedMatches)); }
        [DisplayName("Gedopt"), TypeConverter(typeof(YesNoConverter)), SaveGameCategory("Verfassung")]
        public Boolean Doped
        {
            // Any of bits 0–3 counts as doped. The upper four bits of this byte are not touched by
            // either accessor.
            get => (B(Settings.PlayerRecordBannedOffset + 1u) & DopingBits) != 0;
            set
            {
                var flags = B(Settings.PlayerRecordBannedOffset + 1u);
                // Clearing removes only the low nibble. Setting keeps a byte that already has a
                // doping bit, and otherwise adds DopingSetValue. Example: 0x31 → false gives 0x30;
                // 0x30 → true gives 0x3C; 0x31 → true stays 0x31.
                var state = !value ? (Byte)(flags & ~DopingBits) :
                            (flags & DopingBits) != 0 ? flags :
                            (Byte)(flags | DopingSetValue);
                SetB(Settings.PlayerRecordBannedOffset + 1u, state, nameof(Doped));
            }
        }
        /// <summary>
        /// The red-card ban, the doping byte and the season's yellow cards are three consecutive
        /// bytes starting at the banned offset.
        /// </summary>
        [DisplayName("Gelbe Karten"), SaveGameCategory("Verfassung")]
        public Byte YellowCardsSeason { get => B(Settings.PlayerRecordBannedOffset + 2u); set => SetB(Settings.PlayerRecordBannedOffset + 2u, value, nameof(YellowCardsSeason)); }

        // Stimmung
        [DisplayName("Unzufrieden"), Editor(typeof(FlagsEnumEditor), typeof(System.Drawing.Design.UITypeEditor)), TypeConverter(typeof(FlagsEnumConverter)), SaveGameCategory("Stimmung")]
        public PlayerEnums.Unhappy Unhappy { get => (PlayerEnums.Unhappy)U16(Settings.PlayerRecordUnhappyOffset); set => SetU16(Settings.PlayerRecordUnhappyOffset, (UInt16)value, nameof(Unhappy)); }
        /// <summary>
        /// The happy value is the single byte after the 16-bit Unhappy flag word.
        /// </summary>
        [DisplayName("Zufrieden"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Stimmung")]
        public PlayerEnums.Happy Happy { get => (PlayerEnums.Happy)B(Settings.PlayerRecordUnhappyOffset + 2u); set => SetB(Settings.PlayerRecordUnhappyOffset + 2u, (Byte)value, nameof(Happy)); }

        // Vertrag
        [DisplayName("Gehalt"), SaveGameCategory("Vertrag")]
        public UInt16 Salary { get => U16(Settings.PlayerRecordSalaryOffset); set => SetU16(Settings.PlayerRecordSalaryOffset, value, nameof(Salary)); }
        /// <summary>
        /// The show-up bonus is the 16-bit word right after the salary.
        /// </summary>
        [DisplayName("Auflaufprämie"), SaveGameCategory("Vertrag")]
        public UInt16 ShowUpBonus { get => U16(Settings.PlayerRecordSalaryOffset + 2u); set => SetU16(Settings.PlayerRecordSalaryOffset + 2u, value, nameof(ShowUpBonus)); }
        [DisplayName("Torprämie"), SaveGameCategory("Vertrag")]
        public UInt16 GoalsBonus { get => U16(Settings.PlayerRecordGoalsBonusOffset); set => SetU16(Settings.PlayerRecordGoalsBonusOffset, value, nameof(GoalsBonus)); }
        [DisplayName("Ablöse"), SaveGameCategory("Vertrag")]
        public UInt16 TransferFee { get => U16(Settings.PlayerRecordTransferFeeOffset); set => SetU16(Settings.PlayerRecordTransferFeeOffset, value, nameof(TransferFee)); }
        [DisplayName("Kaufpreis"), SaveGameCategory("Vertrag")]
        public UInt32 BuyPrice { get => U32(Settings.PlayerRecordBuyPriceOffset); set => SetU32(Settings.PlayerRecordBuyPriceOffset, value, nameof(BuyPrice)); }
        /// <summary>
        /// The record stores the year the contract ends. Reading subtracts the current year and
        /// clamps at 0, so an expired contract shows 0. Example: Year 1998 and stored 2001 give 3.
        /// Setting stores Year + value after a Check with the limits 0 and 20.
        /// </summary>
        [DisplayName("Vertragslaufzeit (Jahre)"), SaveGameCategory("Vertrag")]
        public Byte ContractDuration { get => unchecked((Byte)Math.Max(0, U16(Settings.PlayerRecordContractEndYearOffset) - calendar.Year)); set { Check(value, 0, 20); SetU16(Settings.PlayerRecordContractEndYearOffset, unchecked((UInt16)(calendar.Year + value)), nameof(ContractDuration)); } }
        /// <summary>
        /// The word after the contract end year holds the year the player joined. Example: Year
        /// 1998 and stored 1990 give 8. Setting stores Year − value after a Check with the limits 0
        /// and 50.
        /// </summary>
        [DisplayName("Jahre im Verein"), SaveGameCategory("Vertrag")]
        public Byte YearsInClub { get => unchecked((Byte)(calendar.Year - U16(Settings.PlayerRecordContractEndYearOffset + 2u))); set { Check(value, 0, 50); SetU16(Settings.PlayerRecordContractEndYearOffset + 2u, unchecked((UInt16)(calendar.Year - value)), nameof(YearsInClub)); } }
        [DisplayName("Vertragsdetails"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Vertrag")]
        public PlayerEnums.Contract ContractDetails { get => (PlayerEnums.Contract)B(Settings.PlayerRecordContractDetailsOffset); set => SetB(Settings.PlayerRecordContractDetailsOffset, (Byte)value, nameof(ContractDetails)); }
        [DisplayName("Karriere"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Vertrag")]
        public PlayerEnums.Career Career { get => (PlayerEnums.Career)B(Settings.PlayerRecordCareerOffset); set => SetB(Settings.PlayerRecordCareerOffset, (Byte)value, nameof(Career)); }
        /// <summary>
        /// Unlike Nationality, this reads and writes the whole byte, with no mask.
        /// </summary>
        [DisplayName("Stammverein (Land)"), TypeConverter(typeof(DescriptionEnumConverter)), SaveGameCategory("Vertrag")]
        public PlayerEnums.Country HomeCountry { get => (PlayerEnums.Country)B(Settings.PlayerRecordHomeCountryOffset); set => SetB(Settings.PlayerRecordHomeCountryOffset, (Byte)value, nameof(HomeCountry)); }
        [DisplayName("Stammverein (ID)"), SaveGameCategory("Vertrag")]
        public UInt16 HomeClubId { get => U16(Settings.PlayerRecordHomeClubOffset); set => SetU16(Settings.PlayerRecordHomeClubOffset, value, nameof(HomeClubId)); }

        // Statistik
        [DisplayName("Rote Karten"), SaveGameCategory("Statistik")]
        public Byte RedCards { get => B(Settings.PlayerRecordRedCardsOffset); set => SetB(Settings.PlayerRecordRedCardsOffset, value, nameof(RedCards)); }
        [DisplayName("Gelb-Rote Karten"), SaveGameCategory("Statistik")]
        public Byte YellowRedCards { get => B(Settings.PlayerRecordYellowRedCardsOffset); set => SetB(Settings.PlayerRecordYellowRedCardsOffset, value, nameof(YellowRedCards)); }
        [DisplayName("Tore"), SaveGameCategory("Statistik")]
        public Byte Goals { get => B(Settings.PlayerRecordGoalsOffset); set => SetB(Settings.PlayerRecordGoalsOffset, value, nameof(Goals)); }
        [DisplayName("Eigentore"), SaveGameCategory("Statistik")]
        public Byte OwnGoals { get => B(Settings.PlayerRecordOwnGoalsOffset); set => SetB(Settings.PlayerRecordOwnGoalsOffset, value, nameof(OwnGoals)); }
        [DisplayName("Vorlagen"), SaveGameCategory("Statistik")]
        public Byte Assists { get => B(Settings.PlayerRecordAssistsOffset); set => SetB(Settings.PlayerRecordAssistsOffset, value, nameof(Assists)); }
        [DisplayName("Joker-Tore"), SaveGameCategory("Statistik")]
        public Byte JokerGoals { get => B(Settings.PlayerRecordJokerGoalsOffset); set => SetB(Settings.PlayerRecordJokerGoalsOffset, value, nameof(JokerGoals)); }
        [DisplayName("Einsätze"), SaveGameCategory("Statistik")]
        public Byte Appearances { get => B(Settings.PlayerRecordAppearancesOffset); set => SetB(Settings.PlayerRecordAppearancesOffset, value, nameof(Appearances)); }
        [DisplayName("Eingewechselt"), SaveGameCategory("Statistik")]
        public Byte SubbedIn { get => B(Settings.PlayerRecordSubbedInOffset); set => SetB(Settings.PlayerRecordSubbedInOffset, value, nameof(SubbedIn)); }
        [DisplayName("Ausgewechselt"), SaveGameCategory("Statistik")]
        public Byte SubbedOut { get => B(Settings.PlayerRecordSubbedOutOffset); set => SetB(Settings.PlayerRecordSubbedOutOffset, value, nameof(SubbedOut)); }
        [DisplayName("Tore für Aufwertung"), SaveGameCategory("Statistik")]
        public Byte UpgradeGoals { get => B(Settings.PlayerRecordUpgradeGoalsOffset); set => SetB(Settings.PlayerRecordUpgradeGoalsOffset, value, nameof(UpgradeGoals)); }
        [DisplayName("Länderspiele"), SaveGameCategory("Statistik")] 
        public Byte Caps { get => B(Settings.PlayerRecordCapsOffset); set => SetB(Settings.PlayerRecordCapsOffset, value, nameof(Caps)); }
        /// <summary>
        /// The flag is bit 3 (0x08) of the same byte that Career reads and writes in full. The
        /// value Career shows therefore includes this bit, and setting Career overwrites it. This
        /// setter changes only bit 3.
        /// </summary>
        [DisplayName("Aus Nationalteam zurückgetreten"), TypeConverter(typeof(YesNoConverter)), SaveGameCategory("Statistik")]
        public Boolean NationalTeamRetired { get => (B(Settings.PlayerRecordCareerOffset) & 0x08) != 0; set { var career = B(Settings.PlayerRecordCareerOffset); career = (Byte)(value ? career | 0x08 : career & ~0x08); SetB(Settings.PlayerRecordCareerOffset, career, nameof(NationalTeamRetired)); } }
    }
}
