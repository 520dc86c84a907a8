/*
 * Holds one player's record: identity, club, looks, family, status bits, position, skills,
 * fitness, season statistics and contract terms, all plainly settable. Several read-only
 * properties are derived from these fields. They combine the names for display and sorting, test
 * bits in Flags and NationalTeam, flag youth players and report injuries. The injury state reads
 * InjuryDays when CacheEntry is nonzero and RecordInjured otherwise. Clone gives a copy whose
 * arrays are separate, so edits to one never reach the other.
 */
using System;
using A3_Trainer.Controller;

namespace A3_Trainer.Model;

// One row of the player database. String fields use the empty string instead of null so they can always be shown as-is.

internal sealed class Player
{
    internal int Index
    {
        get;
        set;
    }

    internal string FirstName
    {
        get;
        set;
    } = "";

    internal string LastName
    {
        get;
        set;
    } = "";

    internal string ArtistName
    {
        get;
        set;
    } = "";

    // First and surname are stored separately
    internal string FullName => (FirstName + " " + LastName).Trim();

    // The way the squad and transfer lists sort players
    internal string ListName
    {
        // Avoids a stray comma when one part is empty.
        get
        {
            if ( FirstName.Length == 0 ) return LastName;
            if ( LastName.Length == 0 ) return FirstName;

            // With both parts set, last name A and first name B sort as "A, B".
            return LastName + ", " + FirstName;
        }
    }

    internal int ClubCountry
    {
        get;
        set;
    }

    internal int ClubNumber
    {
        get;
        set;
    }

    internal GameDate BirthDate
    {
        get;
        set;
    }

    internal int Nationality
    {
        get;
        set;
    }

    internal int SecondNationality
    {
        get;
        set;
    }

    internal int SkinColor
    {
        get;
        set;
    }

    internal int Beard
    {
        get;
        set;
    }

    internal int HairColor
    {
        get;
        set;
    }

    internal int HairType
    {
        get;
        set;
    }

    internal bool HomegrownForeigner
    {
        get;
        set;
    }

    internal bool NationalPlayer
    {
        get;
        set;
    }

    internal bool CaptainRetired
    {
        get;
        set;
    }

    internal int NationalTeam
    {
        get;
        set;
    }

    // Transfer-list flag, bit 0 of the national-team value
    internal bool OnTransferList => (NationalTeam & StatusFlag.OnTransferList) != 0;

    internal int Relationship
    {
        get;
        set;
    }

    internal int NameCountry
    {
        get;
        set;
    }

    internal int Partner
    {
        get;
        set;
    }

    internal int ChildCount
    {
        get;
        set;
    }

    /// <summary>
    /// The five child slots are allocated up front, whatever ChildCount holds.
    /// </summary>
    internal int[] ChildNames
    {
        get;
        set;
    } = new int[5];

    internal GameDate[] ChildBirthDates
    {
        get;
        set;
    } = new GameDate[5];

    internal int Hobby
    {
        get;
        set;
    }

    // Status flags
    internal uint Flags
    {
        get;
        set;
    }

    /// <summary>
    /// Darling and Hated test separate CrowdFlag bits, and nothing here stops both from being set
    /// at once.
    /// </summary>
    internal bool Darling => (Flags & CrowdFlag.Darling) != 0;

    internal bool Hated => (Flags & CrowdFlag.Hated) != 0;

    internal int Strength
    {
        get;
        set;
    }

    internal int Position
    {
        get;
        set;
    }

    internal int YouthTeam
    {
        get;
        set;
    }

    /// <summary>
    /// Any nonzero YouthTeam counts as youth; Tables.Team turns the code into a label.
    /// </summary>
    internal bool IsYouth => YouthTeam != 0;

    internal int SidePosition1
    {
        get;
        set;
    }

    internal int SidePosition2
    {
        get;
        set;
    }

    internal int Talent
    {
        get;
        set;
    }

    internal int ShirtNumber
    {
        get;
        set;
    }

    internal int Reputation
    {
        get;
        set;
    }

    internal int Foot
    {
        get;
        set;
    }

    internal int Skills
    {
        get;
        set;
    }

    internal int MinusSkills
    {
        get;
        set;
    }

    internal int Traits
    {
        get;
        set;
    }

    internal int Character
    {
        get;
        set;
    }

    internal int Condition
    {
        get;
        set;
    }

    internal int Freshness
    {
        get;
        set;
    }

    internal int Morale
    {
        get;
        set;
    }

    internal int FormBase
    {
        get;
        set;
    }

    internal int Health
    {
        get;
        set;
    }

    internal int InjuryDays
    {
        get;
        set;
    }

    internal int InjuryType
    {
        get;
        set;
    }

    internal bool Groggy
    {
        get;
        set;
    }

    internal bool RecordInjured
    {
        get;
        set;
    }

    internal int[] SeasonStats
    {
        get;
        // Sized to SeasonStat.All.Length, giving one counter per season statistic.
        set;
    } = new int[SeasonStat.All.Length];

    internal int Salary
    {
        get;
        set;
    }

    internal int MatchBonus
    {
        get;
        set;
    }

    internal int GoalBonus
    {
        get;
        set;
    }

    internal int ReleaseClause
    {
        get;
        set;
    }

    internal int ContractEndYear
    {
        get;
        set;
    }

    internal int ContractFlags
    {
        get;
        set;
    }

    // Object reference of the game's working copy (0 = none).

    internal uint CacheEntry
    {
        get;
        set;
    }

    /// <summary>
    /// A zero CacheEntry is the only value treated as having no working copy.
    /// </summary>
    internal bool HasWorkingCopy => CacheEntry != 0;

    // Injury state as the editor sees it, independent of whether a working copy exists
    internal bool IsInjured => HasWorkingCopy ? InjuryDays > 0 : RecordInjured;

    internal Player Clone()
    {
        // After this line the three arrays are still shared with the source; the next assignments
        // replace them.
        Player copy = (Player) MemberwiseClone();

        // The only array fields are the seasons table and the children, which closes the clone completely.
        copy.SeasonStats = (int[]) SeasonStats.Clone();
        copy.ChildNames = (int[]) ChildNames.Clone();
        // GameDate is a struct, so cloning the array copies the dates themselves and not
        // references.
        copy.ChildBirthDates = (GameDate[]) ChildBirthDates.Clone();

        return copy;
    }
}
