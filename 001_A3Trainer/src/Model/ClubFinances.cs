namespace A3_Trainer.Model;

// Debt state of a club.

internal sealed class ClubFinances
{
    internal ClubKey Key
    {
        get;
        set;
    }

    // Maximum total debt the bank grants
    internal int Overdraft
    {
        get;
        set;
    }

    internal int LoanCount
    {
        get;
        set;
    }

    internal long LoanTotal
    {
        get;
        // A long, so the summed loans may exceed the int range used by Overdraft.
        set;
    }

    internal bool IsPublic
    {
        get;
        set;
    }

    internal ClubFinances Clone()
    {
        // All fields are values, so the shallow copy is independent.
        return (ClubFinances) MemberwiseClone();
    }
}
