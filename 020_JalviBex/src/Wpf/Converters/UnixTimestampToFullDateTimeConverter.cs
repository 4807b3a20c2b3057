namespace JalviBex.Wpf.Converters
{
    /// <summary>
    /// Converts a Unix timestamp (seconds since 1970-01-01 UTC) to the local full date and long time text
    /// ("F" format) of the culture; null or a non-numeric value gives UnsetValue.
    /// </summary>
    public class UnixTimestampToFullDateTimeConverter : UnixTimestampToFriendlyDateTimeConverter
    {
        public UnixTimestampToFullDateTimeConverter() : base("F")
        {
        }
    }
}
