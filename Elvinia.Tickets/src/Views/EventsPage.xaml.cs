/*
 * Connects the page to its view model whenever the binding context is set: any change to the month
 * filter items scrolls the month picker's popup list to the last item, and both pickers run the
 * view model's filter-changed command.
 */
using System.Linq;

using Elvinia.Tickets.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsPage : ContentPage
    {
        public EventsPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // This cast throws on a non-null context of any other type, while null passes through.
            var viewModel = (EventsViewModel)BindingContext;

            if (viewModel != null)
            {
                viewModel.Filters.EventMonthItems.CollectionChanged += (sender, args) =>
                {
                    var last = viewModel.Filters.EventMonthItems.LastOrDefault();
                    if (last != null)
                        MonthPicker.PopupListView.ScrollTo(last, ScrollToPosition.MakeVisible, true);
                };
            }

            // With no view model, the null-conditional clears both pickers' commands to null.
            LocationPicker.Command = viewModel?.FilterChangedCommand;
            MonthPicker.Command = viewModel?.FilterChangedCommand;
        }
    }
}
