/*
 * A list of key/value pairs with case-insensitive lookup by key, used both to collect parsed link
 * values and to build outgoing links. Duplicate keys can exist when items are added with Add;
 * lookups, updates and Delete act on the first match only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvinia.Tickets.Services.DeepLinks
{
    public class QueryParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class QueryParametersCollection : List<QueryParameter>
    {
        public string this[string parameterName]
        {
            get
            {
                parameterName = ConvertParameterName(parameterName);
                // Returns null when the key is absent.
                return this.FirstOrDefault(i => string.Equals(i.Key, parameterName, StringComparison.InvariantCultureIgnoreCase))?.Value;
            }
            set
            {
                // Updates the first matching item or appends a new one, keeping the key's case as
                // given.
                var parameter = this.FirstOrDefault(i => string.Equals(i.Key, parameterName, StringComparison.InvariantCultureIgnoreCase));

                if (parameter == null)
                {
                    parameter = new QueryParameter()
                    {
                        Key = parameterName,
                        Value = value
                    };
                    Add(parameter);
                }

                parameter.Value = value;
            }
        }

        public void Delete(string parameterName)
        {
            parameterName = ConvertParameterName(parameterName);
            // Removes only the first match; a missing key does nothing.
            for (int i = 0; i < Count; i++)
            {
                if (String.Equals(this[i].Key, parameterName, StringComparison.InvariantCultureIgnoreCase))
                {
                    RemoveAt(i);
                    return;
                }
            }
        }

        public bool ContainsKey(string parameterName)
        {
            parameterName = ConvertParameterName(parameterName);
            return this.Any(i => string.Equals(i.Key, parameterName, StringComparison.InvariantCultureIgnoreCase));
        }

        private string ConvertParameterName(string originalName)
        {
            // Lowercasing leaves a null name null; the comparisons are already case-insensitive.
            return originalName?.ToLower();
        }
    }
}
