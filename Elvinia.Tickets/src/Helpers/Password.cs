using System;
using System.Linq;
using System.Security.Cryptography;

namespace Elvinia.Tickets.Helpers
{
	public static class Password
	{
		private const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private const string Digits = "0123456789";
		private const string Symbols = "!@#$%^&*()_-+=[]{};:,.?";

		/// <summary>
		/// A random password of the given length with the given number of symbols, at least one
		/// letter and one digit.
		/// </summary>
		public static string Generate(int length, int nonAlphanumeric)
		{
			var chars = new char[length];
			for (int i = 0; i < length; i++)
			{
				var set = i < nonAlphanumeric ? Symbols : i == nonAlphanumeric ? Letters : i == nonAlphanumeric + 1 ? Digits : Letters + Digits;
				chars[i] = set[RandomNumberGenerator.GetInt32(set.Length)];
			}

			return new string(chars.OrderBy(_ => RandomNumberGenerator.GetInt32(int.MaxValue)).ToArray());
		}
	}
}
