/*
 * Input checks for e-mail addresses and passwords; null fails every check.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Elvinia.Tickets.Helpers
{
	public static class ValidationHelper
	{
		public const int MinPasswordLength = 8;

		private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]{2,}$", RegexOptions.Compiled);

		public static bool IsEmailValid(string email)
		{
			return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
		}

		public static bool IsPasswordLengthValid(string password)
		{
			return password != null && password.Length >= MinPasswordLength;
		}

		/// <summary>
		/// A password holds at least one letter and one digit.
		/// </summary>
		public static bool IsValidPassword(string password)
		{
			return password != null && password.Any(char.IsLetter) && password.Any(char.IsDigit);
		}
	}
}
