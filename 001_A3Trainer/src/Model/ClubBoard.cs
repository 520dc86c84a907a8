/*
 * Groups a club's founding date, its two office holders and its season totals. Clone returns a
 * copy whose office holders are separate objects, so editing the copy leaves the source untouched.
 */
namespace A3_Trainer.Model;

// Board side of a club: founding date and the two office holders

internal sealed class ClubBoard
{
    internal ClubKey Key
    {
        get;
        set;
    }

    internal GameDate Founded
    {
        get;
        set;
    }

    internal BoardMember President
    {
        get;
        set;
    } = new BoardMember();

    internal BoardMember Opposition
    {
        get;
        set;
    } = new BoardMember();

    // Season account
    internal int Goals
    {
        get;
        set;
    }

    internal int Conceded
    {
        get;
        set;
    }

    internal int Games
    {
        get;
        set;
    }

    internal int Points
    {
        get;
        set;
    }

    internal ClubBoard Clone()
    {
        ClubBoard copy = (ClubBoard) MemberwiseClone();

        // MemberwiseClone would share both BoardMember references, so each one is cloned again.
        // Key and Founded are structs and are already copied by value.
        copy.President = President.Clone();
        copy.Opposition = Opposition.Clone();

        return copy;
    }
}
