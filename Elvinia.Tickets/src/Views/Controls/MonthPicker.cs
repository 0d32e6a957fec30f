/*
 * Sets the calendar icons on the Picker base; adds nothing else.
 */
namespace Elvinia.Tickets.Views.Controls
{
    /// <summary>
    /// Picker of months.
    /// </summary>
    public class MonthPicker : Picker
    {
        public MonthPicker()
        {
            Icon = "ic_calendar_normal.png";
            IconActive = "ic_calendar_active.png";
        }
    }
}
