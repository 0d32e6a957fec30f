/*
 * Newtonsoft.Json converter for List<T> properties that accepts either a JSON array or a single
 * value. It only reads: CanWrite is false, so serialization uses the default behaviour.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BaseTools.Core.Utility.JsonConverters
{
	public class SingleOrArrayJsonConverter<T> : JsonConverter
	{
		public override bool CanConvert(Type objectType) => objectType == typeof(List<T>);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
			var token = JToken.Load(reader);
			// An array maps directly, while any other token becomes a one-element list: "a" reads
			// as ["a"], and ["a","b"] stays two items.
			return token.Type == JTokenType.Array ? token.ToObject<List<T>>() : new List<T> { token.ToObject<T>() };
		}

        public override bool CanWrite { get => false; }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
	}
}
