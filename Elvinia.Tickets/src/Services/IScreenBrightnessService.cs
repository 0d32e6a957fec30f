/*
 * Reads the current brightness, which can be null, applies a custom value or restores the default.
 */
using System.Threading.Tasks;

namespace Elvinia.Tickets.Services
{
	public interface IScreenBrightnessService
	{
		double? CurrentBrightness { get; }
		Task ApplyCustomBrightness(double? value);
		Task RestoreDefaultBrightness();
	}
}
