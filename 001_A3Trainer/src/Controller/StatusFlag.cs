namespace A3_Trainer.Controller
{
    // Status flag bits on the player flags (CompactOffset.Flags / RecordOffset.Flags); NationalTeamRetired
    // and OnTransferList are bits of the player's national-team byte (Player.NationalTeam).
    internal static class StatusFlag
    {
        /// <summary>
        /// Single-bit masks, so each can be set or cleared without touching the other bits.
        /// </summary>
        internal const int HomegrownForeigner = 0x10;
        internal const int CaptainRetired = 0x40;
        internal const int NationalPlayer = 0x80;
        internal const int NationalTeamRetired = 0x02;
        internal const int OnTransferList = 0x01;
    }
}
