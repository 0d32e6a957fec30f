/*
 * Stateless extension helpers for the UI: joining strings, finding a view's on-screen position,
 * duration and date labels, masked card numbers, nearest-value and approximate-equality
 * comparisons, and lenient version parsing. Date and card labels use localized StringResources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvinia.Tickets.Resources;
using Xamarin.Forms;

namespace Elvinia.Tickets.Helpers
{
	public static class Functions
	{
		public static T As<T>(this object value) where T : class => value as T;

		public static string ToCommaString(this IEnumerable<string> values)
		{
			// The trim removes a separator left by an empty first or last entry; for example, {"",
			// "a"} joins to ", a" and becomes "a".
			return values == null ? null : string.Join(", ", values).Trim(',',' ');
		}
		public static string ToCommaString(params string[] values)
		{
			return values.AsEnumerable().ToCommaString();
		}

		public static (double x, double y) GetScreenCoordinates(this VisualElement view)
		{
			var absoluteX = view.X;
			var absoluteY = view.Y;

			// Adds the offset of each ancestor up to the App and subtracts the scroll offset of
			// any ScrollView, which gives the on-screen position.
			if (view.Parent.GetType() != typeof(App))
			{
				var parentView = (VisualElement)view.Parent;
				while (parentView != null)
				{
					absoluteX += parentView.X;
					absoluteY += parentView.Y;

					if (parentView is ScrollView scrollView)
					{
						absoluteX -= scrollView.ScrollX;
						absoluteY -= scrollView.ScrollY;
					}

					parentView = parentView.Parent.GetType() == typeof(App) ? null : (VisualElement)parentView.Parent;
				}
			}

			return (absoluteX, absoluteY);
		}

		public static Task ScrollToAsync(this ScrollView scrollView, Element element,
			ScrollToPosition position = ScrollToPosition.MakeVisible, bool animated = true)
		{
			return scrollView.ScrollToAsync(element, position, animated);
		}

		public static string ToDurationString(this int minutes)
		{
			return (TimeSpan.FromMinutes(minutes)).ToDurationString();
		}

		public static string ToDurationString(this TimeSpan value)
		{
			// Only the hour component (0 to 23) and the minutes are shown, and hours are left out
			// when zero: 135 minutes gives "2h 15m" and 45 gives "45m".
			return (value.Hours > 0 ? value.Hours.ToString() + "h " : null)
				+ value.Minutes.ToString() + "m";
		}

		public static string ToDateString(this DateTime value, string format = "d")
		{
			string s;
			if (value.Date == DateTime.Today)
			{
				s = StringResources.Today;
			}
			else if (value.Date == DateTime.Today.AddDays(1))
			{
				s = StringResources.Tomorrow;
			}
			else
			{
				s = value.ToString(format);
				// Upper-cases the first letter of day names, which some cultures format in lower
				// case.
				if (format.Equals("dddd"))
					s = Char.ToUpper(s[0]) + s.Substring(1);
			}

			return s;
		}

		public static string ToDateString(this DateTimeOffset value, string format = "d")
		{
			return ToDateString(value.DateTime, format);
		}

		public static string ToFormattedCardNumber(this string value)
		{
			if (!string.IsNullOrEmpty(value) && value.Length > 4)
			{
				var lastFourDigits = value.Substring(value.Length - 4);
				return string.Format(StringResources.BonusCard_CardNumberFormat, lastFourDigits);
			}

			return null;
		}

		public static int CloserValue(int a, int b, int compareValue)
		{
			// Differences are computed as long, so int.MaxValue minus int.MinValue doesn't
			// overflow. A tie returns 0; otherwise the closer value is returned, e.g. (3, 10, 5)
			// gives 3.
			var aL = (long)a;
			var bL = (long)b;
			var compareValueL = (long)compareValue;

			var aD = Math.Abs(compareValueL - aL);
			var bD = Math.Abs(compareValueL - bL);

			if (aD == bD)
				return 0;

			return aD <= bD ? a : b;
		}

		public static bool IsApproxEqualTo(this double initialValue, double value)
		{
			return IsApproxEqualTo(initialValue, value, 1E-05);
		}

		public static bool IsApproxEqualTo(this double initialValue, double value, double epsilon)
		{
			return Math.Abs(initialValue - value) < epsilon;
		}

		public static bool IsApproxEqualTo(this float initialValue, float value)
		{
			return IsApproxEqualTo(initialValue, value, 1E-05f);
		}

		public static bool IsApproxEqualTo(this float initialValue, float value, float epsilon)
		{
			return Math.Abs(initialValue - value) < epsilon;
		}

		public static Version ParseVersion(string version)
		{
			if (Version.TryParse(version, out var v))
				return v;
			// A bare integer such as "7" fails Version.TryParse and becomes 7.0; any other
			// unparsable text becomes 0.0.
			if (int.TryParse(version, out var majorVersion))
				v = new Version(majorVersion, 0);
			else
				v = new Version(0, 0);
			return v;
		}
	}
}
