/*
 * Newtonsoft.Json helpers that return the caller's default instead of throwing, for null or empty
 * input and for any serialization failure.
 */
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Helpers
{
    public static class JsonHelper
    {
        public static string SerializeSafe(object data, string defaultValue)
        {
            if (data == null) return defaultValue;

            try
            {
                return JsonConvert.SerializeObject(data);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static T DeserializeOrDefault<T>(string data, T defaultValue)
        {
            if (string.IsNullOrEmpty(data)) return defaultValue;

            try
            {
                // A JSON literal null still gives default(T), not defaultValue. Only empty input
                // and exceptions return defaultValue.
                return JsonConvert.DeserializeObject<T>(data);
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
