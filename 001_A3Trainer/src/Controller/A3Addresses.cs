using System.Collections.Generic;

namespace A3_Trainer.Controller {
    /// <summary>
    /// Adressen und Tabellen von Anstoss 3 (Version 1.40), die A3Game und die Eingriffe brauchen.
    /// </summary>
    internal static class A3Addresses {
        /// <summary>
        /// Word offsets in a career record (0xA4DE78 + (manager − 1) × 2164) and the title each one
        /// counts. Not known from the code: the offsets and names must match the game's career
        /// record; the code only fixes that they lie below Dismissed at 0x1BA.
        /// </summary>
        internal static readonly KeyValuePair<int, string>[] CareerTitles = {
            new KeyValuePair<int, string>(0x1A2, "Meisterschaften"),
            new KeyValuePair<int, string>(0x1A4, "Pokalsiege"),
            new KeyValuePair<int, string>(0x1A6, "Ligapokalsiege"),
            new KeyValuePair<int, string>(0x1A8, "Supercupsiege"),
            new KeyValuePair<int, string>(0x1AA, "Landesmeistercup"),
            new KeyValuePair<int, string>(0x1AC, "Pokalsiegercup"),
            new KeyValuePair<int, string>(0x1AE, "UEFA-Cup"),
            new KeyValuePair<int, string>(0x1B0, "Weltpokal"),
            new KeyValuePair<int, string>(0x1B2, "Aufstiege"),
            new KeyValuePair<int, string>(0x1B4, "Europameistertitel"),
            new KeyValuePair<int, string>(0x1B6, "Weltmeistertitel"),
            new KeyValuePair<int, string>(0x1B8, "Manager des Jahres")
        };

        /// <summary>
        /// Manager fields that the game also keeps in its data pool (0xA62578 + (manager − 1) ×
        /// 8536): {offset from 0x1B995E8, pool offset, length}. Not known from the code: the
        /// blocks must match the game's pool layout; they cover the fields A3Game reads through
        /// ManagerField and stay clear of the pool's birthday (+78) and totals (+0x23C, 20 bytes).
        /// </summary>
        internal static readonly int[][] ManagerDataMap = {
            new[] { 0x00, 0x00, 0x40 },      // Namen, Verein, Stufe, Nerven, Jahre, Beliebtheit
            new[] { 0x50, 0x100, 0x54 },     // Vertrag, Privatvermögen, Vertrauen
            new[] { 0x17FA, 0x300, 16 * 14 } // Kompetenzen je Stufe
        };

        /// <summary>
        /// The call in the day-end routine that TransferInjector redirects (E8 rel32) and the
        /// routine it calls. Not known from the code: both must match the game's code; the call
        /// site must hold E8 with a displacement that points at DayEndFunction.
        /// </summary>
        internal const uint DayEndCallSite = 0x4A1230;
        internal const uint DayEndFunction = 0x4A5000;
        /// <summary>
        /// The game's own transfer routine (cdecl: player, old country, old club, new country,
        /// new club, fee, immediate; returns a TransferInjector.Outcome). Not known from the code:
        /// it must match the routine the game uses for its own transfers.
        /// </summary>
        internal const uint TransferFunction = 0x4B2000;

        /// <summary>
        /// The call that applies an interview answer (E8 rel32; the first argument points at the
        /// answer's effects, four dwords), the routine it calls and the answer text the game
        /// shows below the answers. Not known from the code: all three must match the game.
        /// </summary>
        internal const uint InterviewCallSite = 0x5C3410;
        internal const uint InterviewFunction = 0x5C8000;
        internal const uint InterviewText = 0xB60000;
        internal const int InterviewTextSize = 128;
    }
}
