/*
 * Holds one club's names, manager contract terms and bonuses, sponsor flags, image and popularity
 * figures as plain settable values. Two values are worked out on read: the shown fan popularity
 * scales the stored figure by FanWeight, and the board trust adds base and bonus. Both results are
 * clamped to 0..100. Clone gives an independent copy because every field is a value type or a
 * string.
 */
using System;

namespace A3_Trainer.Model;

// Mutable snapshot of one club's character, finances and management setup.

internal sealed class ClubInfo
{
    internal ClubKey Key
    {
        get;
        set;
    }

    internal string Name
    {
        get;
        set;
    } = "";

    internal string ShortName
    {
        get;
        set;
    } = "";

    internal string City
    {
        get;
        set;
    } = "";

    // Manager currently holding the post.
    internal int Manager
    {
        get;
        set;
    } = 1;

    internal string ManagerFirstName
    {
        get;
        set;
    } = "";

    internal string ManagerLastName
    {
        get;
        set;
    } = "";

    /// <summary>
    /// A percentage used by ShownFans. The default of 100 leaves a value unscaled apart from the
    /// 0..100 clamp.
    /// </summary>
    internal int FanWeight
    {
        get;
        set;
    } = 100;

    internal int SeasonStartMoney
    {
        get;
        set;
    }

    internal bool HasAdsContract
    {
        get;
        set;
    }

    internal int Ads
    {
        get;
        set;
    }

    internal bool HasOutfitter
    {
        get;
        set;
    }

    internal int Outfitter
    {
        get;
        set;
    }

    internal int Image
    {
        get;
        set;
    }

    internal int Trouble
    {
        get;
        set;
    }

    internal int ManagerSalary
    {
        get;
        set;
    }

    internal int PointBonus
    {
        get;
        set;
    }

    internal int CupBonus
    {
        get;
        set;
    }

    internal int TitleBonus
    {
        get;
        set;
    }

    internal int GoalBonus
    {
        get;
        set;
    }

    internal bool ClubOption
    {
        get;
        set;
    }

    internal int ContractYears
    {
        get;
        set;
    }

    internal bool ExitClause
    {
        get;
        set;
    }

    internal int ManagerPrivateMoney
    {
        get;
        set;
    }

    internal int MediaPopularity
    {
        get;
        set;
    }

    internal int PublicPopularity
    {
        get;
        set;
    }

    internal int FanPopularity
    {
        get;
        set;
    }

    // The home crowd that is shown is scaled by the FanWeight percentage.
    internal int ShownFanPopularity => ShownFans( FanPopularity );

    internal int ShownFans( int value )
    {
        // Multiplies before dividing so the integer result truncates only once. For example, 80 at
        // weight 150 gives 120, which clamps to 100; 33 at weight 50 gives 16; any negative
        // product becomes 0.
        return Math.Min( Math.Max( value * FanWeight / 100, 0 ), 100 );
    }

    internal int BoardTrustBase
    {
        get;
        set;
    }

    /// <summary>
    /// Added to BoardTrustBase when BoardTrust is read. For example, base 95 with bonus 10 shows as
    /// 100, and base 10 with bonus -20 shows as 0.
    /// </summary>
    internal int BoardTrustBonus
    {
        get;
        set;
    }

    // Displayed board trust, base plus bonus clamped to 0..100.
    internal int BoardTrust => Math.Min( Math.Max( BoardTrustBase + BoardTrustBonus, 0 ), 100 );

    /// <summary>
    /// No deeper copy is needed: every field is an int, a bool, a string or the ClubKey struct.
    /// </summary>
    internal ClubInfo Clone()
    {
        return (ClubInfo) MemberwiseClone();
    }
}
