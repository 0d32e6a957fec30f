/*
 * Reads ISO dates through IsoDateTimeConverter and, for nullable targets only, turns any date
 * before 1 January of year 2 into null. For example, 0001-01-01 becomes null for a DateTime?.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Elvinia.Tickets.Data.JsonConverters
{
    public class BirthDateConverter : IsoDateTimeConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            object obj = base.ReadJson(reader, objectType, existingValue, serializer);
            // A non-nullable DateTime can't hold null, so it gets the parsed value unchanged.
            if(Nullable.GetUnderlyingType(objectType) == null)
            {
                return obj;
            }
            if(obj is DateTime && (DateTime)obj < _minValidDate)
            {
                obj = null;
            }
            return obj;
        }
        private static readonly DateTime _minValidDate = new DateTime(2, 1, 1);
    }    
}
