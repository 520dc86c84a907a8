namespace ObmeLia.Model
{
    /// <summary>A trainer's competencies at one level: one value per CompetencyKey.</summary>
    public class CoachCompetencyLevel
    {
        private readonly ushort[] values = new ushort[System.Enum.GetValues(typeof(CoachEnums.CompetencyKey)).Length];

        public int Get(CoachEnums.CompetencyKey key)
        {
            return values[(int)key];
        }

        internal void Set(CoachEnums.CompetencyKey key, ushort value)
        {
            values[(int)key] = value;
        }
    }
}
