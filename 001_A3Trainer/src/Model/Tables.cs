/*
 * Supplies the editor's fixed code tables and labels: bit masks and limits for packed player
 * fields, German display names indexed by stored code, and functions that turn ratings into
 * wording. Popularity and ClubImage share Level, which walks a descending list of thresholds.
 * BoardTrust and Association use their own if-chains. Inside this class, PositionName alone checks
 * its index and falls back to "?".
 */
using A3_Trainer.Controller;

namespace A3_Trainer.Model;

// Code tables of the editor and the wording of the rating levels.

internal static class Tables
{
    /// <summary>
    /// Equals the index of the goalkeeper entry in Positions; SkillsFor compares against it to pick
    /// the keeper skill list.
    /// </summary>
    internal const int Goalkeeper = 1;
    /// <summary>
    /// The largest strength value, equal to the largest unsigned byte.
    /// </summary>
    internal const int MaxStrength = 255;
    /// <summary>
    /// Keeps the low seven bits of a health value, giving 0..127.
    /// </summary>
    internal const int HealthTypeMask = 0x7F;
    internal const int MaxFormBase = 20;
    /// <summary>
    /// The low two bits select one of the four Relationships labels; for example, 0b10 gives index
    /// 2.
    /// </summary>
    internal const int RelationshipMask = 0x3;
    internal const int RelationshipStateShift = 2;
    /// <summary>
    /// The state field lies just above the relationship bits: 0x7 &lt;&lt; 2 is 0x1C, covering bits
    /// 2..4. A raw 0x0B therefore gives relationship 0x0B &amp; 0x3 = 3 and state (0x0B &amp; 0x1C)
    /// &gt;&gt; 2 = 2.
    /// </summary>
    internal const int RelationshipStateMask = 0x7 << RelationshipStateShift;
    /// <summary>
    /// Keeps the low five bits, giving 0..31.
    /// </summary>
    internal const int AssociationTroubleMask = 0x1F;

    /// <summary>
    /// Indexed by position code, with a dash at index 0; its eleven entries bound PositionName.
    /// </summary>
    internal static readonly string[] Positions = [ "–", "TO", "LI", "IV", "LV", "RV", "RM", "LM", "DM", "OM", "ST" ];

    internal static readonly string[] Talents = [ "riesig", "groß", "mittel", "klein", "keins" ];

    /// <summary>
    /// Indexed by foot code, with a dash at index 0.
    /// </summary>
    internal static readonly string[] Feet = [ "–", "rechts", "links", "beidfüßig" ];

    // Position radios of the editor, ordered left to right
    internal static readonly int[] EditorPositions = [ 1, 2, 3, 4, 5, 8, 7, 6, 9, 10 ];

    /// <summary>
    /// Pairs with EditorPositions by index, because the radio order differs from the code order.
    /// For example, the sixth radio carries code 8, whose short name in Positions is DM, and takes
    /// the sixth label here.
    /// </summary>
    internal static readonly string[] EditorPositionNames = [ "Torwart", "Libero", "Innenverteidiger", "linker Verteidiger", "rechter Verteidiger",
                                                              "defensiver Mittelfeldspieler", "linker Mittelfeldspieler", "rechter Mittelfeldspieler",
                                                              "offensiver Mittelfeldspieler", "Stürmer" ];

    /// <summary>
    /// Sixteen labels, returned by SkillsFor for every position other than Goalkeeper.
    /// </summary>
    internal static readonly string[] FieldSkills = [ "Kopfball", "Zweikampf", "Schnelligkeit", "Schußkraft", "Elfmeter", "Freistöße", "Flanken",
                                                      "Torinstinkt", "Laufstärke", "Technik", "Ballzauberer", "Spielmacher", "Viererkette",
                                                      "Spielübersicht", "Ballhalten", "Dribbling" ];

    /// <summary>
    /// Nine labels, used only for the goalkeeper position.
    /// </summary>
    internal static readonly string[] GoalkeeperSkills = [ "Elfmetertöter", "starke Reflexe", "Herauslaufen", "Fangsicherheit", "Fausten", "Ballsicherheit",
                                                           "Schnelligkeit", "weite Abschläge", "weite Abwürfe" ];

    internal static readonly string[] Traits = [ "Kämpfernatur", "Trainingsweltmeister", "trainingsfauler Spieler", "Treter", "fairer Spieler", "Mimose",
                                                 "Schlitzohr", "Spezialist", "Allrounder", "flexibler Spieler", "Schiriliebling", "Heimspieler",
                                                 "Schönwetterfußballer", "Joker", "Egoist", "Bruder Leichtfuß" ];

    internal static readonly string[] Character = [ "Führungsperson", "Hitzkopf", "Frohnatur", "Mann ohne Nerven", "Nervenbündel", "Phlegmatiker",
                                                    "Geldgeier", "Vereinsanhänger", "Musterprofi", "Skandalnudel", "Sensibelchen", "Starallüren",
                                                    "Teenie-Star", "Unruhestifter", "Leberwurst", "Integrationsfigur" ];

    internal static readonly string[] HealthTypes = [ "normal", "robust", "anfällig", "Knieprobleme", "schnell wieder fit", "dauert bis wieder fit",
                                                      "wehleidig" ];

    internal static readonly string[] ContractValidity = [ "alle Ligen", "nur erste Liga", "mind. 2. Liga", "mind. 3. Liga" ];

    internal static readonly string[] Tribunes = [ "Haupttribüne", "Gegentribüne", "Trib. links", "Trib. rechts" ];

    internal static readonly string[] Scoreboards = [ "keine Anzeigetafel", "Ergebnisanzeige mit Tafeln", "kleine LED-Anzeigetafel", "große LED-Anzeigetafel",
                                                       "Videowand" ];
    internal static readonly string[] StadiumConditions = [ "neu", "fast neu", "unmodern", "angestaubt", "baufällig", "vermodert", "Bruchbude" ];

    internal static readonly string[] FanCrowds = [ "wahre Horden", "sehr hoch", "hoch", "Durchschnitt", "bescheiden", "ärmlich", "Fans?" ];

    internal static readonly string[] FinancialPowers = [ "minimal", "schlecht", "wenig", "solide", "gut", "reich", "gesegnet" ];

    internal static readonly string[] Hooligans = [ "nicht vorhanden", "wenige und feige", "ein paar – aber kräftige", "viele und schlimme" ];

    internal static readonly string[] InvestmentPartners = [ "Sorgenfrei & Sohn (Tagesgeld)", "Kostol & Any", "Windig & Schnellweg", "Dipl.-Kfm. Sorglos", "Mme Véronique" ];

    internal static readonly string[] Regions = [ "Nord", "Süd" ];

    internal static readonly string[] FanTypes = [ "normal", "lautstark", "verwöhnt", "anspruchsvoll", "treu", "erfolgshungrig", "frustriert", "euphorisch" ];

    internal static readonly string[] Boards = [ "Pulverfass", "Schleudersitz", "nervös", "normal", "anspruchslos", "treu" ];

    /// <summary>
    /// Its length of seven sizes each per-level row of the manager competency table.
    /// </summary>
    internal static readonly string[] Competencies = [ "Verhandlungsgeschick", "Motivationsfähigkeit", "Trainingsgestaltung", "Autorität",
                                                       "Fremdsprachenkenntnisse", "Ausstrahlung", "Umgang mit jungen Spielern" ];

    internal static readonly string[] SkinColors = [ "hell", "dunkel", "schwarz", "asiatisch" ];

    internal static readonly string[] HairColors = [ "hellblond", "blond", "braun", "rot", "schwarz", "Glatze", "grau" ];

    internal static readonly string[] HairTypes = [ "extrem kurz", "kurz", "Wuschelkopf", "lang", "Sonderfrisur" ];

    internal static readonly string[] Beards = [ "unrasiert", "Bart", "Schnurrbart", "Ziegenbart" ];

    // Relationship status
    internal static readonly string[] Relationships = [ "keine", "Freundin", "verlobt", "verheiratet" ];

    internal static readonly string[] RelationshipStates = [ "zusammen", "getrennt", "geschieden", "auseinander", "Scheidung" ];

    internal static readonly string[] Hobbies = [ "keins", "Ameisen kartieren", "Angeln", "ANSTOSS 3", "Aquarium", "Billard", "Börse", "Briefmarken sammeln",
                                                  "Bücher schreiben", "Computerspielen", "Familie", "Football", "Frauen", "Frösche sammeln",
                                                  "Fußball", "Gartenarbeit", "Gitarre spielen", "Glücksspiel", "Golf", "Gut essen gehen",
                                                  "Imkerei", "Kampfsport", "Kino", "Kirchenchor", "Kunst sammeln", "Lesen", "Modellbau",
                                                  "Modelleisenbahn", "Motorrad fahren", "Musik hören", "Radfahren", "Reisen", "Schwimmen",
                                                  "Segeln", "Ski fahren", "Tauchen", "Tennis", "Terrierzucht", "Teure Autos", "Wandern" ];

    internal static string Popularity( int value )
    {
        // Eight thresholds lead to nine labels. For example, 96 exceeds 95 and gives Gottstatus,
        // 90 stops at 87 and gives Supermann, and 19 or below runs past every threshold to
        // Feindbild.
        return Level( value, [ 95, 87, 79, 69, 59, 49, 39, 19 ], "Gottstatus", "Supermann", "Sehr gut", "Angesehen", "Mittel", "Gering", "Unbeliebt", "Rotes Tuch", "Feindbild" );
    }

    internal static string BoardTrust( int percent, string club )
    {
        // Checked first, so exactly 100 and anything above name the club.
        if ( percent >= 100 ) return "König von " + club;

        if ( percent >= 90 ) return "absolut unumstritten";
        if ( percent >= 80 ) return "breites Vertrauen";
        if ( percent >= 70 ) return "ziemliche Anzahl Kritiker";
        if ( percent >= 60 ) return "keine sichere Stellung mehr";
        // The thresholds step down by ten and then by five at the end; for example, 57 stops here.
        if ( percent >= 55 ) return "Rauswurf steht unmittelbar bevor";

        // Covers everything below 55, negatives included.
        return "ein Wunder, noch da zu sein";
    }

    internal static string ClubImage( int value )
    {
        // For example, 50 gives sehr beliebt, while 30 is at or below 44 and 34 but above 24, so
        // it gives neutral; 14 or below reaches the last label.
        return Level( value, [ 44, 34, 24, 14 ], "sehr beliebt", "recht angesehen", "neutral", "wenig angesehen", "vollkommen verhaßt" );
    }

    internal static string Association( int trouble )
    {
        // The thresholds rise, so lower trouble reads better. For example, 6 fails the checks for
        // under 2 and under 5 and lands on normal.
        if ( trouble < 2 ) return "ausgezeichnet";
        if ( trouble < 5 ) return "angesehen";
        if ( trouble < 9 ) return "normal";
        if ( trouble < 23 ) return "bescheiden";

        // Reached for any trouble of 23 or more.
        return "verzockt";
    }

    /// <summary>
    /// Expects above in descending order and names to have exactly one more entry than above. The
    /// level counts thresholds the value does not exceed and stops at the first one it exceeds. If
    /// the value is at or below every threshold, the level equals above.Length and selects the last
    /// name.
    /// </summary>
    private static string Level( int value, int[] above, params string[] names )
    {
        int level = 0;

        while ( level < above.Length && value <= above[ level ] ) ++level;

        return names[ level ];
    }

    /// <summary>
    /// Chooses the nine keeper skill labels for Goalkeeper and the sixteen field skill labels for
    /// any other code.
    /// </summary>
    internal static string[] SkillsFor( int position ) => position == Goalkeeper ? GoalkeeperSkills : FieldSkills;

    internal static string Team( int youthTeam )
    {
        // Only 0 and 9..11 have names; any other code, such as 5, shows as Jugend (5).
        return youthTeam switch
               {
                   0 => "1. Mannschaft",
                   9 => "C-Jugend",
                   10 => "B-Jugend",
                   11 => "A-Jugend",
                   _ => "Jugend (" + youthTeam + ")"
               };
    }

    internal static string PositionName( int value )
    {
        // Returns "?" for negative codes or codes of 11 and above instead of throwing.
        return value >= 0 && value < Positions.Length ? Positions[ value ] : "?";
    }
}
