/*
 * Newtonsoft converter that reads DateTimeOffset values into one time zone named at construction;
 * other types go to the base ISO converter. A value the reader already parsed as a local DateTime
 * is moved to the same instant in that zone. A string with a zero offset under AssumeUniversal
 * keeps its clock time and takes the zone's offset for that time. Any other offset is converted to
 * the same instant in the zone.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Elvinia.Tickets.Data.JsonConverters
{
    public class TimeZoneDateTimeConverter : IsoDateTimeConverter
    {
        public TimeZoneDateTimeConverter(
            string defaultTimeZoneId,
            DateTimeStyles dateTimeOffsetStyles = DateTimeStyles.AssumeUniversal)
        {
            // FindSystemTimeZoneById throws for an id unknown on this system, so a bad id fails
            // when the converter is built.
            _timeZone = TimeZoneInfo.FindSystemTimeZoneById(defaultTimeZoneId);
            _dateTimeOffsetStyles = dateTimeOffsetStyles;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if(objectType != typeof(DateTimeOffset) && objectType != typeof(DateTimeOffset?))
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }

            // A value already read as a local DateTime has a known instant; shift it into the zone.
            if(reader.Value is DateTime localValue && localValue.Kind == DateTimeKind.Local)
            {
                return TimeZoneInfo.ConvertTime(new DateTimeOffset(localValue), _timeZone);
            }

            var serializedValue = reader.Value?.ToString();
            // For nullable targets an empty or missing value becomes null. A non-nullable target
            // with no value reaches Parse and throws.
            if(objectType == typeof(DateTimeOffset?) && string.IsNullOrEmpty(serializedValue))
            {
                return null;
            }

            var dateTimeOffsetValue = DateTimeOffset.Parse(serializedValue, Culture, _dateTimeOffsetStyles);
            
            // Example: with a zone at +02:00, "2021-07-01T18:00:00" (no offset, so assumed UTC)
            // reads as 18:00+02:00, not 20:00+02:00. An explicit "Z" takes this path too.
            if((_dateTimeOffsetStyles & DateTimeStyles.AssumeUniversal) == DateTimeStyles.AssumeUniversal && dateTimeOffsetValue.Offset == TimeSpan.Zero)
            {
                // DateTimeOffset.DateTime has Unspecified kind, so the offset is taken for that
                // clock time in the zone, daylight saving included.
                var zoneAdjustedOffset = _timeZone.GetUtcOffset(dateTimeOffsetValue.DateTime);
                
                return new DateTimeOffset(dateTimeOffsetValue.DateTime, zoneAdjustedOffset);
            }
            else
            {
                // For example, 18:00+03:00 becomes the same instant shown as 17:00+02:00.
                return TimeZoneInfo.ConvertTime(dateTimeOffsetValue, _timeZone);
            }
        }

        #region -- Private fields --

        private readonly TimeZoneInfo _timeZone;
        private readonly DateTimeStyles _dateTimeOffsetStyles;

        #endregion
    }
}
