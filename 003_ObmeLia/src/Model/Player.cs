namespace ObmeLia.Model
{
    /// <summary>A player as a transfer needs him: his record and the club he plays for.</summary>
    public class Player : Entity
    {
        /// <summary>The player's id, which numbers his record.</summary>
        public ushort NameRecordId { get; set; }
        public PlayerEnums.Country ClubCountry { get; set; }
        public byte ClubId { get; set; }
        public PlayerEnums.Position Position { get; set; }
        public byte Level { get; set; }
    }
}
