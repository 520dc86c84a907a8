/*
 * Starts the patcher's window and defines the text patches it offers, along with the two colour
 * themes for its screens. Main sets up Windows Forms and runs a PatchForm with candidate game
 * folders. These are built from the first command-line argument, the program's base directory and
 * a registry reader. Each TextPatch subclass here has a long Name, a short Title and a fixed array
 * of TextChange entries. Each entry swaps an old text for a new one in numbered strings, dialogs
 * or events, or in the tips. Theme holds a light and a dark palette, picks one from the saved or
 * system choice, and applies it to menus, combo boxes, buttons, title bars and native controls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace ELRIRIXPatch {
    static class Program {
        [STAThread]
        static void Main(string[] args) {
            // Both calls must come before any window is created; SetCompatibleTextRenderingDefault
            // throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // With no arguments FirstOrDefault yields null, so only the base directory and the
            // registry remain as sources. ReadRegistry is passed as a delegate, not called here,
            // so CandidateFolders decides whether it is called.
            Application.Run(new PatchForm(GameInstall.CandidateFolders(args.FirstOrDefault(),
                AppDomain.CurrentDomain.BaseDirectory, GameInstall.ReadRegistry)));
        }
    }

    /// <summary>
    /// Replaces the DM and Mark labels with the euro sign and leaves every number as it is. In each
    /// event here the new text ends in as many extra spaces as the swap removed characters. For
    /// example, event 229 loses one character going from "DM" to "€" and gains one trailing space,
    /// and event 501 loses three going from "Mark" to "€" and ends in three spaces.
    /// </summary>
    sealed class Currency : TextPatch {
        public override string Name {
            get { return "Beträge in € statt DM, auch in Ereignissen und Tipps; die Zahlen bleiben gleich"; }
        }
        public override string Title { get { return "Euro statt DM"; } }
        /// <summary>
        /// Strings 2162 to 2164 and the long dialog list share one " DM" to " €" pair. Tips takes
        /// no numbers, so that change is not tied to any listed entry.
        /// </summary>
        internal override TextChange[] Changes { get; } = {
            TextChange.Strings(" DM", " €", 2162, 2163, 2164),
            TextChange.Strings("eine weitere Mark", "einen weiteren Euro", 1764),
            TextChange.Dialogs(" DM", " €", 116, 131, 132, 136, 193, 198, 199, 207, 208, 209, 210, 212,
                213, 214, 215, 216, 217, 220, 234, 236, 237, 238, 239, 241, 242, 243, 244, 245, 248, 259,
                263, 265, 270, 271, 276, 279, 281, 283, 286, 293, 294, 299, 311, 337, 376, 377, 378, 389,
                403, 434, 440, 452, 474, 482, 492, 510, 513, 516, 522, 528, 533, 546, 547, 549, 559, 570,
                577, 578, 581, 582, 583, 588, 589, 593, 595, 605, 612, 620, 628),
            TextChange.Event(229,
                "Ein Wettbüro bietet Ihrem Verein %s DM für eine Niederlage im nächsten Spiel gegen %s.",
                "Ein Wettbüro bietet Ihrem Verein %s € für eine Niederlage im nächsten Spiel gegen %s. "),
            TextChange.Event(258,
                "Ein Medizinmann aus Afrika bietet Ihnen gegen eine einmalige Gebühr von 300.000 DM " +
                "an, alle Formwerte Ihrer Mannschaft um fünf Punkte zu erhöhen. Nehmen Sie an?",
                "Ein Medizinmann aus Afrika bietet Ihnen gegen eine einmalige Gebühr von 300.000 € " +
                "an, alle Formwerte Ihrer Mannschaft um fünf Punkte zu erhöhen. Nehmen Sie an? "),
            TextChange.Event(286,
                "Die Existenz Ihrer schwarzen Kasse ist leider den Finanzbehörden zu Ohren gekommen. " +
                "Sie werden zu einer Strafe von 200.000 DM verdonnert. Außerdem muß das Geld sofort " +
                "versteuert werden, so daß weitere %s abgeführt werden müssen. Der Rest wandert direkt " +
                "auf das Vereinskonto.",
                "Die Existenz Ihrer schwarzen Kasse ist leider den Finanzbehörden zu Ohren gekommen. " +
                "Sie werden zu einer Strafe von 200.000 € verdonnert. Außerdem muß das Geld sofort " +
                "versteuert werden, so daß weitere %s abgeführt werden müssen. Der Rest wandert direkt " +
                "auf das Vereinskonto. "),
            TextChange.Event(330,
                "Ihr Spieler %s fordert eine Sonderprämie in Höhe von 100.000 DM, da er ein lukratives " +
                "Auslandsangebot vorliegen habe. Sind Sie einverstanden?",
                "Ihr Spieler %s fordert eine Sonderprämie in Höhe von 100.000 €, da er ein lukratives " +
                "Auslandsangebot vorliegen habe. Sind Sie einverstanden? "),
            TextChange.Event(501,
                "Weil Sie unbedingt noch die Anstoß 2-Partie vom Abend zuvor fertig spielen mußten, " +
                "erscheinen Sie zu spät zum Training und müssen 1.000 Mark in die Mannschaftskasse " +
                "zahlen.",
                "Weil Sie unbedingt noch die Anstoß 2-Partie vom Abend zuvor fertig spielen mußten, " +
                "erscheinen Sie zu spät zum Training und müssen 1.000 € in die Mannschaftskasse " +
                "zahlen.   "),
            TextChange.Tips(" DM", " €")
        };
    }

    /// <summary>
    /// Renames the man-marker position to centre back, both as the abbreviation MD and as the full
    /// word, across strings, dialogs and two events.
    /// </summary>
    sealed class CentreBack : TextPatch {
        public override string Name {
            get { return "Innenverteidiger (IV) statt Manndecker (MD)"; }
        }
        public override string Title { get { return "Innenverteidiger"; } }
        /// <summary>
        /// Event 906 is reworded, not just renamed, so that the sentence still reads well when %s
        /// is filled with the new position name. Event 909 carries only the bare word, so that
        /// change covers just that word.
        /// </summary>
        internal override TextChange[] Changes { get; } = {
            TextChange.Strings("MD", "IV", 1144),
            TextChange.Strings("Manndecker", "Innenverteidiger", 1174, 1370),
            TextChange.Dialogs("MD", "IV", 200, 396, 609),
            TextChange.Dialogs("Manndecker", "Innenverteidiger", 291),
            TextChange.Event(906,
                "Ihr Spieler %s hat eine neue Hauptposition gelernt, er ist nun %s.",
                "Ihr Spieler %s hat eine neue Hauptposition gelernt: %s.     "),
            TextChange.Event(909, "Manndecker", "Innenverteidiger")
        };
    }

    /// <summary>
    /// Swaps four European cup names for their newer forms across strings and dialogs. Dialog 626
    /// is listed under three separate changes, so one dialog can take several swaps.
    /// </summary>
    sealed class CupNames : TextPatch {
        public override string Name {
            get {
                return "UEFA-Cup, Cup der Pokalsieger, Weltcup und ECL-Cup statt UEFA-Pokal, " +
                    "Pokal der Pokalsieger, Weltpokal und UI-Cup";
            }
        }
        public override string Title { get { return "Europapokale"; } }
        /// <summary>
        /// Inflected and spaced forms need their own entries because the old text has to be written
        /// out exactly. "Pokals der Pokalsieger" at 2643 and "UEFA - Pokals" at 2642 are examples.
        /// TextTypos also lists string 2642 with the same old text "UEFA - Pokals", but turns it
        /// into "UEFA-Pokals" rather than "UEFA-Cups".
        /// </summary>
        internal override TextChange[] Changes { get; } = {
            TextChange.Strings("Pokal der Pokalsieger", "Cup der Pokalsieger", 1556, 1561, 1869, 2032,
                2488, 2497, 2500, 2503, 5390, 5648),
            TextChange.Strings("Pokals der Pokalsieger", "Cups der Pokalsieger", 2643),
            TextChange.Dialogs("Pokal der Pokalsieger", "Cup der Pokalsieger", 509, 626),
            TextChange.Dialogs("Europapokal der Pokalsieger", "Cup der Pokalsieger", 274),
            TextChange.Strings("UEFA-Pokal", "UEFA-Cup", 1557, 1562, 1870, 2033, 2489, 2498, 2501, 2504,
                5391, 5649, 5761, 6282),
            TextChange.Strings("UEFA-Pokalplatz", "UEFA-Cup-Platz", 1077),
            TextChange.Strings("UEFA - Pokals", "UEFA-Cups", 2642),
            TextChange.Dialogs("UEFA-Pokal", "UEFA-Cup", 241, 270, 271, 281, 626, 629),
            TextChange.Strings("Weltpokal", "Weltcup", 2490, 5653, 5763, 5970),
            TextChange.Dialogs("Weltpokal", "Weltcup", 626),
            TextChange.Strings("UI-Cup", "ECL-Cup", 1558, 1879, 2034, 2492, 5393, 5655, 6352),
            TextChange.Strings("UIC", "ECL", 5972),
            TextChange.Dialogs("UI-Cup", "ECL-Cup", 274),
            TextChange.Dialogs("UIC", "ECL", 274)
        };
    }

    /// <summary>
    /// Renames leagues to their present names; the string number decides which new name a shared
    /// old text gets.
    /// </summary>
    sealed class LeagueNames : TextPatch {
        public override string Name {
            get {
                return "Heutige Ligennamen: 1. und 2. Bundesliga, Regionalliga West, Championship, " +
                    "League One, Ligue 1 und 2";
            }
        }
        public override string Title { get { return "Liganamen"; } }
        /// <summary>
        /// The same old text can get different new texts by number. "2. Liga" becomes "2.
        /// Bundesliga" at 1020 but the shorter "2. B.liga" at 5584. "Division 1" becomes
        /// "Champions." at 5590 but "Ligue 1" at 1028 and 5592.
        /// </summary>
        internal override TextChange[] Changes { get; } = {
            TextChange.Strings("Bundesliga", "1. Bundesliga", 1019),
            TextChange.Strings("2. Liga", "2. Bundesliga", 1020),
            TextChange.Strings("2. Liga", "2. B.liga", 5584),
            TextChange.Strings("Regionalliga West/Südwest", "Regionalliga West", 1024),
            TextChange.Strings("RL W./SW..", "RL West", 5588),
            TextChange.Dialogs("Regionalliga West-Südwest", "Regionalliga West", 275),
            TextChange.Dialogs("West-Südwest", "West", 189),
            TextChange.Strings("Division One", "Championship", 1026),
            TextChange.Strings("Division Two", "League One", 1027),
            TextChange.Strings("Division 1", "Champions.", 5590),
            TextChange.Strings("Division 2", "League One", 5591),
            TextChange.Strings("Division 1", "Ligue 1", 1028, 5592),
            TextChange.Strings("Division 2", "Ligue 2", 1029, 5593),
            TextChange.Strings("1a Division", "Primera D.", 5595)
        };
    }

    /// <summary>
    /// Relabels the eight groups from digits to letters, one string per group and one per pair of
    /// groups.
    /// </summary>
    sealed class GroupLetters : TextPatch {
        public override string Name { get { return "Gruppen A bis H statt 1 bis 8"; } }
        public override string Title { get { return "Gruppen A bis H"; } }
        /// <summary>
        /// Strings 6032 to 6039 hold the single groups in order, so Gruppe 1 maps to A and so on up
        /// to 8 and H. The pairs 1/2 to 5/6 sit at 2132 to 2134, while 7/8 is at 6052.
        /// </summary>
        internal override TextChange[] Changes { get; } = {
            TextChange.Strings("Gruppe 1", "Gruppe A", 6032),
            TextChange.Strings("Gruppe 2", "Gruppe B", 6033),
            TextChange.Strings("Gruppe 3", "Gruppe C", 6034),
            TextChange.Strings("Gruppe 4", "Gruppe D", 6035),
            TextChange.Strings("Gruppe 5", "Gruppe E", 6036),
            TextChange.Strings("Gruppe 6", "Gruppe F", 6037),
            TextChange.Strings("Gruppe 7", "Gruppe G", 6038),
            TextChange.Strings("Gruppe 8", "Gruppe H", 6039),
            TextChange.Strings("Gruppen 1/2", "Gruppen A/B", 2132),
            TextChange.Strings("Gruppen 3/4", "Gruppen C/D", 2133),
            TextChange.Strings("Gruppen 5/6", "Gruppen E/F", 2134),
            TextChange.Strings("Gruppen 7/8", "Gruppen G/H", 6052)
        };
    }

    /// <summary>
    /// Modernises contract wording in one string set and several dialogs.
    /// </summary>
    sealed class ContractTerms : TextPatch {
        public override string Name {
            get {
                return "Grundgehalt statt Festgehalt, Ausstiegsklausel statt Freigabeklausel und fixer " +
                    "Ablöse, Rekordtransfers statt Supertransfers";
            }
        }
        public override string Title { get { return "Vertragsbegriffe"; } }
        /// <summary>
        /// Dialogs 293, 294 and 311 appear under both "Festgehalt" and "Fixe Ablöse vereinbart", so
        /// each of these dialogs takes two swaps. The longer release-clause phrases are listed for
        /// their own dialogs: "Fixe Ablöse vereinbart" for 293, 294 and 311, and "Ausstieg bei
        /// Angebot möglich" for 279. The shorter forms are listed for the others.
        /// </summary>
        internal override TextChange[] Changes { get; } = {
            TextChange.Strings("Festgehalt", "Grundgehalt", 2658),
            TextChange.Dialogs("Festgehalt", "Grundgehalt", 209, 210, 279, 293, 294, 311, 389, 490, 612),
            TextChange.Dialogs("Freigabeklausel", "Ausstiegsklausel", 221, 401, 402),
            TextChange.Dialogs("Fixe Ablöse vereinbart", "Ausstiegsklausel", 293, 294, 311),
            TextChange.Strings("Fixe Ablöse", "Ausstiegsklausel", 2410),
            TextChange.Dialogs("Fixe Ablöse", "Ausstiegsklausel", 200, 568),
            TextChange.Strings("Ausstieg bei Angebot möglich", "Ausstiegsklausel", 2664),
            TextChange.Dialogs("Ausstieg bei Angebot möglich", "Ausstiegsklausel", 279),
            TextChange.Dialogs("Ausstieg bei Angebot", "Ausstiegsklausel", 210),
            TextChange.Strings("Supertransfers", "Rekordtransfers", 2153)
        };
    }

    /// <summary>
    /// Fixes punctuation and spelling in strings and events. This is the only patch in this file
    /// that overrides Group, placing itself under PatchGroup.Patches.
    /// </summary>
    sealed class TextTypos : TextPatch {
        public override string Name {
            get {
                return "Satzzeichen und Schreibfehler in Texten des Spiels (z. B. „rechter Verteidiger..“)";
            }
        }
        public override string Title { get { return "Tippfehler"; } }
        public override PatchGroup Group { get { return PatchGroup.Patches; } }
        /// <summary>
        /// Event 899 drops a doubled "mehr". Event 905 keeps its sentence and only gains trailing
        /// spaces. Events 911 to 913 drop a stray final full stop after the position name.
        /// </summary>
        internal override TextChange[] Changes { get; } = {
            TextChange.Strings(", und er ist", "und er ist", 1201),
            TextChange.Strings("harter Spieler.", "harter Spieler", 1333),
            TextChange.Strings("Spiele gewonnen", "Spiele gewonnen.", 1120),
            TextChange.Strings("sehr zufrieden", "sehr zufrieden.", 1750, 1751),
            TextChange.Strings("Meinung, das es", "Meinung, daß es", 1754),
            TextChange.Strings("des Nationalen Pokals", "des nationalen Pokals", 2641),
            TextChange.Strings("UEFA - Pokals", "UEFA-Pokals", 2642),
            TextChange.Strings("Europäischer Superc.", "Europ. Supercup", 2035),
            TextChange.Strings("E.Supercup", "E. Supercup", 5762),
            TextChange.Event(911, "rechter Verteidiger.", "rechter Verteidiger"),
            TextChange.Event(912, "rechter Mittelfeldspieler.", "rechter Mittelfeldspieler"),
            TextChange.Event(913, "linker Mittelfeldspieler.", "linker Mittelfeldspieler"),
            TextChange.Event(899,
                "Ihr Verein teilt Ihnen mit, daß ab dem Saisonende kein Interesse mehr an einer weiteren " +
                "Zusammenarbeit mehr besteht. Es müßten neue Impulse kommen, um den Verein in eine gute " +
                "Zukunft zu steuern. ",
                "Ihr Verein teilt Ihnen mit, daß ab dem Saisonende kein Interesse mehr an einer weiteren " +
                "Zusammenarbeit besteht. Es müßten neue Impulse kommen, um den Verein in eine gute " +
                "Zukunft zu steuern. "),
            TextChange.Event(905, "Ein Teil Ihres Stadions wurde fertiggestellt.",
                "Ein Teil Ihres Stadions wurde fertiggestellt.        ")
        };
    }

    // --- Themes of the program's own screens ----------------------------------------
    sealed class Theme {
        /// <summary>
        /// Theme names handed to SetWindowTheme through StyleNative when the dark look is wanted,
        /// one for scroll bars and one for combo boxes.
        /// </summary>
        internal const string DarkScrollBars = "DarkMode_Explorer";
        internal const string DarkComboBox = "DarkMode_CFD";

        /// <summary>
        /// Read only by PrefersDark; the value AppsUseLightTheme under it tells whether apps should
        /// be light.
        /// </summary>
        const string PersonalizeKey =
            @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        // Where the choice is recorded, and how the system is asked which theme it runs.
        internal static string SettingsKey = @"HKEY_CURRENT_USER\Software\ELRIRIX-Patch";
        /// <summary>
        /// This is a static field, not a method, so it can be reassigned. Registry.GetValue returns
        /// null when the key or value is missing, and MeansDark turns null into false, so such a
        /// system counts as light.
        /// </summary>
        internal static Func<bool> PrefersDark = () =>
            MeansDark(Microsoft.Win32.Registry.GetValue(PersonalizeKey, "AppsUseLightTheme", null));
        /// <summary>
        /// Major version 6 or higher gates both native calls below; on older systems StyleTitleBar
        /// and StyleNative do nothing.
        /// </summary>
        internal static bool NativeLooks = Environment.OSVersion.Version.Major >= 6;

        // --- The two themes -------------------------------------------------------
        internal static readonly Theme Light = new Theme {
            Page = Color.FromArgb(244, 246, 245), Line = Color.FromArgb(221, 226, 223),
            Text = SystemColors.ControlText, GrayText = SystemColors.GrayText,
            Link = Color.Empty, ApplyDisabled = Color.FromArgb(211, 217, 214),
            Groups = new [] {
                Color.FromArgb(31, 111, 178), Color.FromArgb(30, 142, 78),
                Color.FromArgb(14, 124, 134), Color.FromArgb(123, 79, 192), Color.FromArgb(192, 106, 30) },
            Surface = Color.White, DisabledSurface = Color.FromArgb(241, 243, 242),
            Border = Color.FromArgb(217, 222, 219), Track = Color.FromArgb(195, 201, 198),
            Title = Color.FromArgb(26, 31, 28), TileText = Color.FromArgb(88, 99, 94),
            DisabledText = Color.FromArgb(166, 173, 170), Pending = Color.FromArgb(232, 138, 0),
            Ring = SystemColors.ControlLight, Arc = SystemColors.Highlight,
            Done = Color.FromArgb(16, 138, 62)
        };
        /// <summary>
        /// Dark is the only theme with IsDark set and the only one that fills the button colours.
        /// Like Light, it has five group colours, and MenuColors reads the first of them.
        /// </summary>
        internal static readonly Theme Dark = new Theme {
            IsDark = true,
            Page = Color.FromArgb(27, 31, 29), Line = Color.FromArgb(52, 58, 55),
            Text = Color.FromArgb(228, 232, 230), GrayText = Color.FromArgb(142, 152, 147),
            Link = Color.FromArgb(108, 180, 255), ApplyDisabled = Color.FromArgb(52, 58, 55),
            Groups = new [] {
                Color.FromArgb(76, 154, 224), Color.FromArgb(61, 184, 110),
                Color.FromArgb(62, 184, 194), Color.FromArgb(164, 128, 232), Color.FromArgb(232, 150, 76) },
            Surface = Color.FromArgb(37, 42, 39), DisabledSurface = Color.FromArgb(32, 36, 34),
            Border = Color.FromArgb(58, 65, 61), Track = Color.FromArgb(88, 96, 92),
            Title = Color.FromArgb(240, 243, 241), TileText = Color.FromArgb(169, 179, 174),
            DisabledText = Color.FromArgb(94, 102, 98), Pending = Color.FromArgb(245, 166, 35),
            Ring = Color.FromArgb(58, 65, 61), Arc = Color.FromArgb(76, 154, 224),
            Done = Color.FromArgb(61, 184, 110),
            Button = Color.FromArgb(46, 52, 49), ButtonHover = Color.FromArgb(56, 63, 59),
            ButtonDown = Color.FromArgb(67, 75, 71), ButtonBorder = Color.FromArgb(74, 82, 78)
        };

        // --- Choosing -------------------------------------------------------------
        internal static Theme For(ThemeChoice choice) {
            // An explicit Dark always wins. System asks PrefersDark, and thanks to
            // short-circuiting that is the only case in which it is called. Every other choice
            // yields Light. For example, System on a machine whose AppsUseLightTheme is 0 gives
            // Dark.
            return choice == ThemeChoice.Dark
                || (choice == ThemeChoice.System && PrefersDark()) ? Dark : Light;
        }

        internal static ThemeChoice LoadChoice() {
            // A missing key or value makes GetValue return null, which ParseChoice turns into
            // System.
            return ParseChoice(Microsoft.Win32.Registry.GetValue(SettingsKey, "Theme", null));
        }

        internal static void SaveChoice(ThemeChoice choice) {
            // Stores the enum name as a string; SetValue creates the key if it does not exist yet.
            // ParseChoice reads back exactly this form.
            Microsoft.Win32.Registry.SetValue(SettingsKey, "Theme", choice.ToString());
        }

        /// <summary>
        /// Only a string that exactly matches a ThemeChoice name is accepted. The match is
        /// case-sensitive, so "dark" or "1" falls back to System, as does null or a number stored
        /// as DWORD.
        /// </summary>
        internal static ThemeChoice ParseChoice(object value) {
            var text = value as string;
            return text != null && Enum.IsDefined(typeof(ThemeChoice), text)
                ? (ThemeChoice)Enum.Parse(typeof(ThemeChoice), text) : ThemeChoice.System;
        }

        internal static bool MeansDark(object appsUseLightTheme) {
            // Only an integer 0 means dark. A value of 1, a missing value or a value of another
            // type all mean light.
            return appsUseLightTheme is int && (int)appsUseLightTheme == 0;
        }

        // --- Putting a screen into a theme ------------------------------------------
        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);
        [System.Runtime.InteropServices.DllImport("uxtheme.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern int SetWindowTheme(IntPtr window, string subAppName, string subIdList);

        // The menu strip gets the professional renderer with the theme's colours, and
        // every item follows the theme's text colour.
        internal void Style(ToolStrip menu) {
            // A new renderer is built on each call, so restyling after a theme switch replaces the
            // old colours.
            menu.Renderer = new ToolStripProfessionalRenderer(new MenuColors(this)) { RoundedEdges = false };
            // Only the items directly in menu.Items are coloured here.
            foreach (ToolStripItem item in menu.Items) item.ForeColor = Text;
        }

        internal void Style(ComboBox list) {
            // The light look uses the system's window colours rather than the theme's own.
            list.BackColor = IsDark ? Button : SystemColors.Window;
            list.ForeColor = IsDark ? Text : SystemColors.WindowText;
        }

        /// <summary>
        /// Both branches set FlatStyle and ForeColor, so a button first styled dark can be restyled
        /// light and back.
        /// </summary>
        internal void Style(Button button) {
            if (IsDark) {
                button.FlatStyle = FlatStyle.Flat;
                button.BackColor = Button;
                button.ForeColor = Text;
                button.FlatAppearance.BorderColor = ButtonBorder;
                button.FlatAppearance.MouseOverBackColor = ButtonHover;
                button.FlatAppearance.MouseDownBackColor = ButtonDown;
            } else {
                // Standard style and UseVisualStyleBackColor hand the face back to the system
                // theme.
                button.FlatStyle = FlatStyle.Standard;
                button.ForeColor = Text;
                button.UseVisualStyleBackColor = true;
            }
        }

        /// <summary>
        /// Does nothing before major version 6. The flag is 1 for dark and 0 for light.
        /// </summary>
        internal static void StyleTitleBar(IntPtr window, bool dark) {
            if (!NativeLooks) return;
            int flag = dark ? 1 : 0;
            // Attributes 19 and 20 both receive the same flag, and the size 4 is the byte length
            // of the int passed by reference. The returned codes are not checked.
            DwmSetWindowAttribute(window, 19, ref flag, 4);
            DwmSetWindowAttribute(window, 20, ref flag, 4);
        }

        internal static void StyleNative(IntPtr window, bool dark, string darkLook) {
            // For light, the sub-app name is null, so the control keeps its ordinary look. For
            // dark, it gets the name passed in, such as DarkScrollBars or DarkComboBox.
            if (NativeLooks) SetWindowTheme(window, dark ? darkLook : null, null);
        }

        /// <summary>
        /// Private setters mean only the two initialisers in this class fill a theme.
        /// </summary>
        public bool IsDark { get; private set; }
        public Color Page { get; private set; }
        public Color Line { get; private set; }
        public Color Text { get; private set; }
        public Color GrayText { get; private set; }
        public Color Link { get; private set; }
        public Color ApplyDisabled { get; private set; }
        public Color[] Groups { get; private set; }
        public Color Surface { get; private set; }
        public Color DisabledSurface { get; private set; }
        public Color Border { get; private set; }
        public Color Track { get; private set; }
        public Color Title { get; private set; }
        public Color TileText { get; private set; }
        public Color DisabledText { get; private set; }
        public Color Pending { get; private set; }
        public Color Ring { get; private set; }
        public Color Arc { get; private set; }
        public Color Done { get; private set; }
        // The button faces, set by the dark theme only.
        public Color Button { get; private set; }
        public Color ButtonHover { get; private set; }
        public Color ButtonDown { get; private set; }
        public Color ButtonBorder { get; private set; }

        // The professional renderer's colour table for the menu.
        internal sealed class MenuColors : ProfessionalColorTable {
            /// <summary>
            /// The theme whose colours every override below reads when the renderer asks.
            /// </summary>
            readonly Theme theme;
            /// <summary>
            /// UseSystemColors is turned off so that the renderer uses these overrides rather than
            /// the system's menu colours.
            /// </summary>
            public MenuColors(Theme theme) { this.theme = theme; UseSystemColors = false; }
            /// <summary>
            /// Computed anew on each read with PatchTile.Blend from Surface and the first group
            /// colour at 0.25. It serves as both the fill and the border of a selected item.
            /// </summary>
            Color Selected { get { return PatchTile.Blend(theme.Surface, theme.Groups[0], 0.25f); } }
            public override Color ToolStripDropDownBackground { get { return theme.Surface; } }
            public override Color ImageMarginGradientBegin { get { return theme.Surface; } }
            public override Color ImageMarginGradientMiddle { get { return theme.Surface; } }
            public override Color ImageMarginGradientEnd { get { return theme.Surface; } }
            public override Color MenuBorder { get { return theme.Border; } }
            public override Color MenuItemBorder { get { return Selected; } }
            public override Color MenuItemSelected { get { return Selected; } }
            /// <summary>
            /// All three check backgrounds use the first group colour, whatever the check's state.
            /// </summary>
            public override Color CheckBackground { get { return theme.Groups[0]; } }
            public override Color CheckSelectedBackground { get { return theme.Groups[0]; } }
            public override Color CheckPressedBackground { get { return theme.Groups[0]; } }
        }
    }
}
