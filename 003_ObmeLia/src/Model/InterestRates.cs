namespace ObmeLia.Model
{
    /// <summary>The game's interest rates in percent and the corporation tax.</summary>
    public class InterestRates
    {
        public decimal Deposit { get; set; }
        public decimal Overdraft { get; set; }
        public decimal OverLimit { get; set; }
        public decimal Loan { get; set; }
        public decimal CallMoney { get; set; }
        public decimal CorporationTax { get; set; }
    }
}
