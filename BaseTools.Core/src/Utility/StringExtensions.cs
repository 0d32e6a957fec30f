/*
 * TruncateString keeps at most maxLength characters, passing null or empty strings through, so
 * "abcdef" with 3 gives "abc". AddParameterToUrlString appends name=value after ? or & without
 * encoding either part.
 */
using System;

namespace BaseTools.Core.Utility
{
	public static class StringExtensions
	{
		public static string TruncateString(this string value, int maxLength)
		{
			return string.IsNullOrEmpty(value) ? value : value.Substring(0, Math.Min(value.Length, maxLength));
		}

        public static string AddParameterToUrlString(this string value, string paramName, string paramValue)
        {
            if (value.Contains("?"))
                return value + "&" + paramName + "=" + paramValue;
            else
                return value + "?" + paramName + "=" + paramValue;
        }
    }
}
