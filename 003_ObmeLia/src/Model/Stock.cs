namespace ObmeLia.Model
{
    /// <summary>One of a trainer's six share slots.</summary>
    public class Stock
    {
        public PlayerEnums.Country Country { get; set; }
        public byte ClubId { get; set; }
        public int Shares { get; set; }
        public ushort Price { get; set; }
    }
}
