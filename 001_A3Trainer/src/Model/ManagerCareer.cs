/*
 * Records one manager's career counters, titles, and games and wins in four tables. Clone copies
 * each of the three arrays, so the copy can be edited without changing the source.
 */
using A3_Trainer.Controller;

namespace A3_Trainer.Model;

// Career record of a manager: dismissals, resignations, stations, years, titles, and games and wins in four tables

internal sealed class ManagerCareer
{
    internal int Manager
    {
        get;
        set;
    } = 1;

    internal int Dismissed
    {
        get;
        set;
    }

    internal int Resigned
    {
        get;
        set;
    }

    internal int Stations
    {
        get;
        set;
    }

    internal int Years
    {
        get;
        set;
    }

    /// <summary>
    /// Sized to the length of A3Addresses.CareerTitles, giving one count per entry there.
    /// </summary>
    internal int[] Titles
    {
        get;
        set;
    } = new int[A3Addresses.CareerTitles.Length];

    internal int[] Games
    {
        get;
        set;
    } = new int[4];

    internal int[] Wins
    {
        get;
        set;
    } = new int[4];

    internal ManagerCareer Clone()
    {
        // MemberwiseClone leaves all three arrays shared until they are replaced below.
        ManagerCareer copy = (ManagerCareer) MemberwiseClone();

        copy.Titles = (int[]) Titles.Clone();
        copy.Games = (int[]) Games.Clone();
        copy.Wins = (int[]) Wins.Clone();

        return copy;
    }
}
