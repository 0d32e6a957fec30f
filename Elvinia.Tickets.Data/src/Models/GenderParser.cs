/*
 * Converts between the Gender enum and text.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---

    using System;

    #endregion


    internal static class GenderParser
    {
        /// <summary>
        /// Male and Female map to their names; any other value, including None, becomes an empty
        /// string.
        /// </summary>
        public static string ConvertToString(Gender gender)
        {
            switch (gender)
            {
                case Gender.Male:
                    return "Male";

                case Gender.Female:
                    return "Female";

                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Null is treated as empty. Matching ignores case through ToLower, so "MALE" returns Male.
        /// Any unmatched text returns None, which keeps a round trip of None through
        /// ConvertToString and back stable.
        /// </summary>
        public static Gender Parse(string value)
        {
            value = value ?? string.Empty;
            value = value.ToLower();

            switch (value)
            {
                case "male":
                    return Gender.Male;

                case "female":
                    return Gender.Female;

                default:
                    return Gender.None;
            }
        }
    }
}
