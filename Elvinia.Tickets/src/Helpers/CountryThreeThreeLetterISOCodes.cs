/*
 * String constants for three-letter country codes. Because they are const, each value is copied
 * into calling code at compile time, so callers must be rebuilt after an edit.
 */
namespace Elvinia.Tickets.Helpers
{
	public static class CountryThreeThreeLetterISOCodes
	{
		public const string Austria = "AUT";
		public const string Romania = "ROU";
		public const string Croatia = "HRV";
		public const string Slovenia = "SVN";
		public const string Serbia = "SRB";
		public const string Montenegro = "MNE";
		public const string Kosovo = "RKS";
		public const string Bosnia = "BIH";
		public const string Albania = "ALB";
		public const string Greece = "GRE";
		public const string Macedonia = "MKD";
		public const string Italy = "ITA";
	}
}
