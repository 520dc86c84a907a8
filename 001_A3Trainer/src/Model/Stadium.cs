using System.Linq;

namespace A3_Trainer.Model;

// Stadium editor struct: four tribunes, each with VIP, seated and standing capacity and a condition.

internal sealed class Stadium
{
    // Address of the record; zero for a default instance that was never decoded from the game.
    internal uint Address
    {
        get;
        set;
    }

    internal string Name
    {
        get;
        set;
    } = "";

    internal string City
    {
        get;
        set;
    } = "";

    internal int[] Vip
    {
        get;
        // Four entries, one per tribune, like Seats, Standing and Condition.
        set;
    } = new int[4];

    internal int[] Seats
    {
        get;
        set;
    } = new int[4];

    internal int[] Standing
    {
        get;
        set;
    } = new int[4];

    internal int[] Condition
    {
        get;
        set;
    } = new int[4];

    internal int TribuneBits
    {
        get;
        set;
    }

    internal int Comfort
    {
        get;
        set;
    }

    internal int Scoreboard
    {
        get;
        set;
    }

    /// <summary>
    /// Sums the three seat kinds over all tribunes; Condition does not count. E.g. 1000 VIP, 20000
    /// seats and 15000 standing give 36000.
    /// </summary>
    internal int Capacity => Vip.Sum() + Seats.Sum() + Standing.Sum();

    internal Stadium Clone()
    {
        // Every per-tribune array is copied so the clone's capacities and conditions are
        // independent.
        Stadium copy = (Stadium) MemberwiseClone();

        copy.Vip = (int[]) Vip.Clone();
        copy.Seats = (int[]) Seats.Clone();
        copy.Standing = (int[]) Standing.Clone();
        copy.Condition = (int[]) Condition.Clone();

        return copy;
    }
}
