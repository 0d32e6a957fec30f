/*
 * A calendar-iconed picker that lists its choices in a modal page bound to this control. Opening
 * centres the list on the current selection before pushing the modal, and closing pops the top
 * modal.
 */
using Elvinia.Tickets.Resources;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class DatePicker : Picker
    {
        /// <summary>
        /// The cast requires PopupView to remain the PickerModal assigned in the constructor.
        /// </summary>
        public override ListView PopupListView => ((PickerModal)PopupView).ListView;

        public DatePicker()
        {
            Icon = "ic_calendar_normal.png";
            IconActive = "ic_calendar_active.png";
            Title = StringResources.Picker_ChooseDate;
            LabelContainerView.Padding = new Thickness(6, 0, 0, 0);

            // Binding the modal to this picker lets its list read the picker's properties.
            PopupView = new PickerModal { BindingContext = this };
        }

        public async override Task OpenPopup()
        {
            try
            {
                if (SelectedItem != null)
                {
                    // Scrolling without animation before the push lets the page appear already
                    // centred.
                    PopupListView.ScrollTo(SelectedItem, ScrollToPosition.Center, false);
                }

                await Navigation.PushModalAsync(PopupView);

                LogCurrentScreen();
            }
            catch { }
        }

        public override async Task ClosePopup()
        {
            try
            {
                // Pops whichever modal is on top of the navigation stack.
                await Navigation.PopModalAsync();
            }
            catch { }
        }
    }
}
