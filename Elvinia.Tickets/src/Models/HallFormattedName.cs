/*
 * Splits a hall name into a description prefix, ending in a space, and the name shown after it. A
 * purely numeric name gets the localized hall label as prefix, and a leading "saal" or "hall"
 * becomes the prefix. Other names stay whole, and both properties stay null for null or empty
 * input.
 */
using System;
using System.Linq;
using Elvinia.Tickets.Resources;

namespace Elvinia.Tickets.Models
{
	public class HallFormattedName
	{
		public HallFormattedName(string hallNameOriginal)
		{
			if (string.IsNullOrEmpty(hallNameOriginal))
				return;
			var words = hallNameOriginal.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 1 && IsHallIdentificator(words[0]))
			{
				HallDescription = $"{StringResources.TicketDetails_HallLabel.ToUpper()} ";
				HallName = hallNameOriginal;
				return;
			}
			if (words.Length == 1 && !IsHallIdentificator(words[0]))
			{
				HallName = hallNameOriginal;
				return;
			}
			if (words.Length == 2 && IsHallPrefix(words[0]))
			{
				HallDescription = $"{words[0]} ";
				HallName = words[1];
				return;
			}
			// With two words ending in a number, the first word becomes the prefix whatever it is;
			// for example, "Kino 3" gives "Kino " and "3".
			if (words.Length == 2 && IsHallIdentificator(words[1]))
			{
				HallDescription = $"{words[0]} ";
				HallName = words[1];
				return;
			}
			if (IsHallPrefix(words[0]))
			{
				HallDescription = $"{words[0]} ";
				HallName = string.Join(" ", words.Skip(1));
				return;
			}
			HallName = hallNameOriginal;
		}

		private static bool IsHallIdentificator(string text) => IsNumeric(text);

		private static bool IsNumeric(string text) =>
			!string.IsNullOrEmpty(text) && !text.Any(c => Char.IsDigit(c) == false);

		private static bool IsHallPrefix(string text) =>
			string.Equals(text, "saal", StringComparison.InvariantCultureIgnoreCase)
			|| string.Equals(text, "hall", StringComparison.InvariantCultureIgnoreCase);

		public string HallDescription { get; set; }
		public string HallName { get; set; }
	}
}
