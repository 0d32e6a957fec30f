using System;

namespace BaseTools.Core.Utility
{
	/// <summary>
	/// Limits a value to the range from min to max using CompareTo; for example, 15.Clamp(0, 10)
	/// returns 10 and -3.Clamp(0, 10) returns 0.
	/// </summary>
	public static class NumericExtension
	{
		public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
		{
			if (val.CompareTo(min) < 0) return min;

			return val.CompareTo(max) > 0 ? max : val;
		}
	}
}
