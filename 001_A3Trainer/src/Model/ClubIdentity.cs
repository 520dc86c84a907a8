namespace A3_Trainer.Model;

// Club description of a club: name of the fans, crowds, the categories the game worked out from its data, and the club ids of
// its rival and friendly club.

internal sealed class ClubIdentity
{
    internal ClubKey Key
    {
        get;
        set;
    }

    internal string FanName
    {
        get;
        // Unlike the other name fields this has no empty-string default, so it is null until
        // assigned.
        set;
    }

    internal int FanCrowd
    {
        get;
        set;
    }

    internal int MaxFanCrowd
    {
        get;
        set;
    }

    internal int Hooligans
    {
        get;
        set;
    }

    internal int FinancialPower
    {
        get;
        set;
    }

    internal bool MediaCity
    {
        get;
        set;
    }

    // 0 = North, 1 = South
    internal int Region
    {
        get;
        set;
    }

    internal int FanType
    {
        get;
        set;
    }

    internal int Board
    {
        get;
        set;
    }

    // Club ids of the friendly and the rival club
    internal int Friend
    {
        get;
        set;
    }

    internal int Rival
    {
        get;
        set;
    }

    internal ClubIdentity Clone()
    {
        // Every field is a value or a string, so the shallow copy is independent of the original.
        return (ClubIdentity) MemberwiseClone();
    }
}
