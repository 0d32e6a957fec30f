/*
 * Records snackbar texts instead of drawing them. Each shown text, upper-cased by default, is
 * appended to a locked list and becomes CurrentText until its duration passes. The color and
 * minimum height are ignored.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    public class DroidSnackbarService : ISnackbarService
    {
        private readonly List<string> _shownTexts = new List<string>();

        public string CurrentText { get; private set; }

        public IReadOnlyList<string> ShownTexts
        {
            get
            {
                lock (_shownTexts)
                    return _shownTexts.ToArray();
            }
        }

        public void ShowSnackbar(string text, Color textColor, bool isUppercase = true, int duration = 4500)
        {
            var shown = isUppercase ? text?.ToUpper() : text;
            lock (_shownTexts)
                _shownTexts.Add(shown);
            CurrentText = shown;
            Device.StartTimer(TimeSpan.FromMilliseconds(duration), () =>
            {
                // Only the text this timer was started for is cleared, so a newer snackbar keeps
                // CurrentText. For two identical texts shown in a row, the first timer clears
                // both.
                if (CurrentText == shown)
                    CurrentText = null;
                return false;
            });
        }

        public void ShowSnackbar(string text, Color textColor, int minHeight, bool isUppercase = true, int duration = 4500)
        {
            ShowSnackbar(text, textColor, isUppercase, duration);
        }
    }
}
