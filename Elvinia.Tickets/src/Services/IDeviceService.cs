/*
 * Device facts: orientation, a small-tablet flag, system culture, and the system version both as a
 * string and as a Version.
 */
using Elvinia.Tickets.Models;
using System;

namespace Elvinia.Tickets.Services
{
	public interface IDeviceService {
		Orientation CurrentOrientation { get; }

		bool IsSmallTablet { get; }

		string SystemCulture { get; }

		string SystemVersion { get; }

		Version SystemVersionNumber { get; }
	}
}
