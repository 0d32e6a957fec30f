/*
 * Two snackbar overloads, the second adding a minimum height. Both default to uppercase text and a
 * duration of 4500.
 */
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
	public interface ISnackbarService
	{
		void ShowSnackbar(string text, Color textColor, bool isUppercase = true, int duration = 4500);
		void ShowSnackbar(string text, Color textColor, int minHeight, bool isUppercase = true, int duration = 4500);
	}
}
