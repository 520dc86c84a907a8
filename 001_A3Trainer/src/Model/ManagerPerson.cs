using System;
using System.Linq;

namespace A3_Trainer.Model;

// Manager editor struct: birthday, nerves, level with its flags and the competencies per level.

internal sealed class ManagerPerson
{
    internal int Manager
    {
        get;
        set;
    } = 1;

    internal GameDate Birthday
    {
        get;
        set;
    }

    internal int Nerves
    {
        get;
        set;
    }

    internal int Level
    {
        get;
        set;
    }

    internal int LevelFlags
    {
        get;
        set;
    }

    internal int LevelInForce( int level )
    {
        return InForce( level, LevelFlags );
    }

    internal static int InForce( int level, int flags )
    {
        if ( level < 12 )
        {
            // Change per flag bit; index 0 is unused as the loop starts at bit 1, and bit 1
            // subtracts one. E.g. level 5 with bits 2 and 3 set becomes 11.
            var enhancements = new[] { 0, -1, 3, 3, 1, 2, 1, 2 };

            for ( int i = 1; i < 8; i++ )
                if ( (flags & (1 << i)) != 0 ) level += enhancements[ i ];

            // Bonuses stop at 12: level 10 with bit 2 set gives 13, capped to 12.
            level = Math.Min( level, 12 );
        }
        else if ( (flags & 0x2) != 0 ) level -= 1; // flag 0x2 lowers a high level

        // Clamp to 0..15, the sixteen rows of Competencies.
        return Math.Min( Math.Max( level, 0 ), 15 );
    }

    // Competencies per act level, laid out [level][competence] (16 levels times seven competencies)
    internal int[][] Competencies
    {
        get;
        set;
    } = Enumerable.Range( 0, 16 ).Select( _ => new int[ Tables.Competencies.Length ] ).ToArray();

    internal ManagerPerson Clone()
    {
        ManagerPerson copy = (ManagerPerson) MemberwiseClone();

        // Each row is cloned, so the clone shares no rows with the original.
        copy.Competencies = Competencies.Select( row => (int[]) row.Clone() ).ToArray();

        return copy;
    }
}
