using System;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Reads the game's calendar values (shifted by the runtime offset) once per instance; the calendar table
    /// entries are read on demand.
    /// </summary>
    public sealed class GameCalendar
    {
        readonly ProcessMemory memory;
        readonly uint shift;

        GameCalendar(ProcessMemory memory, uint shift, short startYear, short dayCounter, short daysPerYear,
            short globalCounter)
        {
            this.memory = memory;
            this.shift = shift;
            StartYear = startYear;
            DayCounter = dayCounter;
            DaysPerYear = daysPerYear;
            GlobalCounter = globalCounter;
        }

        public short StartYear { get; }
        public short DayCounter { get; }
        public short DaysPerYear { get; }
        public short GlobalCounter { get; }

        public static GameCalendar Read(ProcessMemory memory)
        {
            var shift = FixedAddresses.RuntimeShiftFor(memory, memory.Layout);
            if (shift == null)
                return null;
            var startYear = ReadInt16(memory, Settings.StartYearOffset + shift.Value);
            var dayCounter = ReadInt16(memory, Settings.DayCounterOffset + shift.Value);
            var daysPerYear = ReadInt16(memory, Settings.DaysPerYearOffset + shift.Value);
            var globalCounter = ReadInt16(memory, Settings.GlobalCounterOffset + shift.Value);
            // All four values must be readable and DaysPerYear positive, otherwise there is no
            // calendar.
            if (startYear == null || dayCounter == null || daysPerYear == null || globalCounter == null ||
                daysPerYear.Value <= 0)
                return null;
            return new GameCalendar(memory, shift.Value, startYear.Value, dayCounter.Value, daysPerYear.Value,
                globalCounter.Value);
        }

        /// <summary>
        /// Days from today until the given end date, never negative.
        /// </summary>
        public ushort InjuredDaysFromEndDate(short endYear, short endDayOfYear)
        {
            if (endYear < StartYear)
                return 0;
            // Example: StartYear 1999, DaysPerYear 365, DayCounter 100, end date (2000, 20) gives
            // 365 + 20 - 100 = 285.
            var days = (endYear - StartYear) * DaysPerYear + endDayOfYear - DayCounter;
            return days >= 0 ? (ushort)days : (ushort)0;
        }

        /// <summary>Inverse of InjuredDaysFromEndDate: the stored day count back to the end date.</summary>
        public Tuple<short, short> EndDateForInjuredDays(ushort injuredDays)
        {
            // The inverse goes through the calendar table, so it returns null where the table has
            // no entry.
            return DateFromToday(injuredDays);
        }

        /// <summary>Date `days` calendar entries from today, or null when the table has no entry for it.</summary>
        public DateTime? Date(int days)
        {
            var entry = DateFromToday(days);
            return entry == null ? (DateTime?)null
                : new DateTime(entry.Item1, 1, 1).AddDays(entry.Item2);
        }

        Tuple<short, short> DateFromToday(int days)
        {
            // The table is indexed by absolute day count. Each entry is 4 bytes: a short used as
            // the year, then a zero-based day of year. An entry of (2000, 31) becomes 1 February
            // 2000.
            var index = DayCounter + days;
            if (index < 0)
                return null;
            var entry = memory.ReadBytesAtAddress(
                memory.ModuleBase + Settings.CalendarTableOffset + shift + (uint)(index * 4), 4);
            if (entry == null)
                return null;
            var year = BitConverter.ToInt16(entry, 0);
            // A year of 0 marks a missing entry.
            return year == 0 ? null : Tuple.Create(year, BitConverter.ToInt16(entry, 2));
        }

        /// <summary>
        /// The cell holds an absolute GlobalCounter value; this turns it into remaining ticks. A cell of 0 means none.
        /// </summary>
        public byte VulnerableTicksFromEndValue(ushort endValue)
        {
            // Only the low byte of the difference is kept. With GlobalCounter 1000, a cell of 1010
            // gives 10, and VulnerableEndValueForTicks(10) gives back 1010.
            return endValue == 0 ? (byte)0 : (byte)(endValue - GlobalCounter);
        }

        /// <summary>
        /// Inverse of VulnerableTicksFromEndValue: remaining ticks back to the absolute counter value, 0 for none.
        /// </summary>
        public ushort VulnerableEndValueForTicks(byte ticks)
        {
            return ticks == 0 ? (ushort)0 : (ushort)(GlobalCounter + ticks);
        }

        /// <summary>
        /// The offset is relative to the module base.
        /// </summary>
        static short? ReadInt16(ProcessMemory memory, uint moduleOffset)
        {
            var data = memory.ReadBytesAtAddress(memory.ModuleBase + moduleOffset, 2);
            return data == null ? (short?)null : BitConverter.ToInt16(data, 0);
        }
    }
}
