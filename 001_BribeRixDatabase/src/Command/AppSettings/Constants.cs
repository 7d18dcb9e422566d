namespace BribeRix.Database.Command.AppSettings
{
    /// <summary>
    /// Date strings that are spliced straight into SQL text, so they must stay in a format SQL
    /// Server parses.
    /// </summary>
    public static class Constants
    {
        // Minimum date to use when the actual date is outside the accepted range
        public static readonly string LowerBoundAcceptableDate = "1990-01-01 01:00:00";

        // Dates that fall within the SQL smalldatetime range
        public static readonly string SmallDateUpperBoundDate = "2079-01-01 01:00:00";
        public static readonly string SmallDateLowerBoundDate = "1900-01-01 01:00:00";
    }
}
