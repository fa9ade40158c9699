namespace Broadcast.AddIn.Entities
{
    /// <summary>
    /// Field names of the market-data history.
    /// </summary>
    public static class MDE
    {
        /// <summary>
        /// Time of an intraday bar, the column that follows the date (DRF).
        /// </summary>
        public const string MDE_FIELD_PRO_DATE = "HOR";
    }
}
