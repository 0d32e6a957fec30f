using Newtonsoft.Json.Converters;

namespace BaseTools.Core.Utility.JsonConverters
{
    /// <summary>
    /// Writes and reads dates in the format given to the attribute, e.g. "yyyy-MM-dd".
    /// </summary>
    public class DateTimeFormatConverter : IsoDateTimeConverter
    {
        public DateTimeFormatConverter(string format)
        {
            DateTimeFormat = format;
        }
    }
}
