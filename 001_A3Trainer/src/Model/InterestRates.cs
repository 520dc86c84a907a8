/*
 * Holds the season's five bank rates as plain integers. Clone returns a memberwise copy, which is
 * independent because every field is an int.
 */
namespace A3_Trainer.Model;

// Bank conditions for the season.

internal sealed class InterestRates
{
    internal int Interest
    {
        get;
        set;
    }

    internal int Overdraft
    {
        get;
        set;
    }

    internal int Savings
    {
        get;
        set;
    }

    internal int Loan
    {
        get;
        set;
    }

    internal int Deposit
    {
        get;
        set;
    }

    internal InterestRates Clone()
    {
        return (InterestRates) MemberwiseClone();
    }
}
