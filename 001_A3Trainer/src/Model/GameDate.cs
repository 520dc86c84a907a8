using System;

namespace A3_Trainer.Model;

// A date inside the game world.

internal struct GameDate
{
    internal int Year
    {
        get;
    }

    internal int Month
    {
        get;
    }

    internal int Day
    {
        get;
    }

    internal GameDate( int year, int month, int day )
    {
        Year = year;
        Month = month;
        Day = day;
    }

    // A date from a calendar ordinal: January 1st plus the given number of days

    internal static GameDate FromDayOfYear( int year, int dayOfYear )
    {
        // AddDays counts from January 1st, so day 0 is January 1st; year 2000 with 59 gives
        // 29.2.2000. Days past the year's end roll into the next year.
        DateTime date = new DateTime( year, 1, 1 ).AddDays( dayOfYear );

        return new GameDate( date.Year, date.Month, date.Day );
    }

    // Plausibility gate: a year after 1800, a month 1..12 and a day 1..31.
    internal bool IsValid => Year > 1800 && Month >= 1 && Month <= 12 && Day >= 1 && Day <= 31;

    // Completed years on the given day; the birthday itself has already arrived when the dates match

    internal int AgeOn( GameDate today )
    {
        int age = today.Year - Year;

        // Born 15.6.1970: on 14.6.2000 the age is 29, on 15.6.2000 it is 30.
        if ( today.Month < Month || (today.Month == Month && today.Day < Day) ) age -= 1;

        return age;
    }

    /// <summary>
    /// Unlike IsValid, this checks the real month length and DateTime's year range; &amp;&amp;
    /// stops before DaysInMonth sees an out-of-range year or month, which would throw.
    /// </summary>
    internal bool Exists => Year >= 1 && Year <= 9999 && Month >= 1 && Month <= 12 && Day >= 1 && Day <= DateTime.DaysInMonth( Year, Month );

    public override bool Equals( object obj )
    {
        return obj is GameDate other && other.Year == Year && other.Month == Month && other.Day == Day;
    }

    public override int GetHashCode()
    {
        return (Year << 9) ^ (Month << 5) ^ Day;
    }

    // day.month.year

    public override string ToString()
    {
        return Day + "." + Month + "." + Year;
    }
}
